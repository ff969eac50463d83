/*
 * Service lookup return carrying services, categories and packages, each starting as an empty
 * list. FromCoreReturn converts a CoreReturn through the generic base helper.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIServiceReturn : GenericSvcReturn<BIServiceReturn>
    {
        public BIServiceReturn()
        {
            Services = new List<BIService>();
            Categories = new List<BIServiceCategory>();
            Packages = new List<BIPackage>();
        }

        public List<BIPackage> Packages { get; set; }

        public List<BIService> Services { get; set; }

        public List<BIServiceCategory> Categories { get; set; }

        public static new BIServiceReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIServiceReturn>(pRet, pLang);
        }
    }
}
