/*
 * Response with a list of carts, empty by default, and a UsePushyForTerminal flag. FromCoreReturn
 * builds it from a CoreReturn and casts the result to this type.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICartsReturn : GenericSvcReturn<BICartsReturn>
    {
        public BICartsReturn()
        {
            Carts = new List<BICart>();
        }

        public List<BICart> Carts { get; set; }

        public bool UsePushyForTerminal { get; set; }


        new public static BICartsReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BICartsReturn)GenericSvcReturn<BICartsReturn>.FromCoreReturn<BICartsReturn>(pRet, pLang);
        }
    }
}
