/*
 * Response wrapping one BIServiceDiscount, which is null until assigned. FromCoreReturn builds it
 * from a CoreReturn and casts the result to this type.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIServiceDiscountReturn : GenericSvcReturn<BIServiceDiscountReturn>
    {
        public BIServiceDiscountReturn()
        {

        }

        public BIServiceDiscount Discount { get; set; }

        new public static BIServiceDiscountReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BIServiceDiscountReturn)GenericSvcReturn<BIServiceDiscountReturn>.FromCoreReturn<BIServiceDiscountReturn>(pRet, pLang);
        }
    }
}
