/*
 * Returns one quote with an expired flag, built from a CoreReturn by the base generic
 * FromCoreReturn.
 */
using TelleLio.Models.Models;

namespace TelleLio.Models.Models
{
    public class BIQuoteReturn:  GenericSvcReturn<BIQuoteReturn>
    {
        /// <summary>
        /// Quote is not created here and stays null until it is set.
        /// </summary>
        public BIQuoteReturn()
        {
            
        }

        public BIQuote Quote { get; set; }
        public bool IsExpired { get; set; }

        
        public static BIQuoteReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return (BIQuoteReturn)FromCoreReturn<BIQuoteReturn>(pRet, pLang);
        }
    }
}
