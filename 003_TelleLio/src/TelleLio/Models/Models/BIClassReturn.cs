/*
 * Returns a list of classes from a service call, built from a CoreReturn by the base generic
 * FromCoreReturn and cast to this type.
 */
using TelleLio.Models.Models;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIClassReturn : GenericSvcReturn<BIClassReturn>
    {
        public BIClassReturn()
        {
            // Classes starts empty rather than null.
            this.Classes = new List<BIClass>();
        }

        public List<BIClass> Classes { get; set; }

        public static BIClassReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return (BIClassReturn)FromCoreReturn<BIClassReturn>(pRet, pLang);
        }
    }
}
