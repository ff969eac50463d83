/*
 * Service return carrying a cart with today's and future appointments, checkout buttons, saved
 * payment methods, an applied discount and a terminal merchant id. The two appointment lists start
 * empty, while Cart, CheckoutButtons, UserPaymentMethods and AppliedDiscount start null.
 * FromCoreReturn builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BICartReturn : GenericSvcReturn<BICartReturn>
    {
        public BICartReturn()
        {
            TodaysAppointments = new List<BIAppointment>();
            FutureAppointments = new List<BIAppointment>();
        }

        public BICart Cart { get; set; }
        public List<BIAppointment> TodaysAppointments { get; set; }
        public List<BIAppointment> FutureAppointments { get; set; }
        public List<BICheckoutButton> CheckoutButtons { get; set; }
        public List<BIUserPayment> UserPaymentMethods { get; set; }
        public BIServiceDiscount AppliedDiscount { get; set; }
        public string TerminalMerchantId { get; set; }

        public static new BICartReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BICartReturn>(pRet, pLang);
        }
    }
}
