/*
 * Service return reporting whether a balance exists, its amount and a quote. It starts with no
 * balance, a zero amount and an empty BIQuoteItem, and FromCoreReturn builds the typed return.
 */
namespace TelleLio.Models.Models
{
    public class BIBalanceReturn : GenericSvcReturn<BIBalanceReturn>
    {
        public BIBalanceReturn()
        {
            HasBalance = false;
            Balance = 0.0m;
            AppointmentQuote = new BIQuoteItem();
        }

        public bool HasBalance { get; set; }
        public decimal Balance { get; set; }
        public BIQuoteItem AppointmentQuote { get; set; }
        public static new BIBalanceReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIBalanceReturn>(pRet, pLang);
        }
    }
}
