/*
 * Service return carrying a list of company app links, empty on construction, with a
 * FromCoreReturn that builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BICheckVersionReturn : GenericSvcReturn<BICheckVersionReturn>
    {
        public BICheckVersionReturn()
        {
            AppLinks = new List<BICompanyAppLink>();
        }

        public List<BICompanyAppLink> AppLinks { get; set; }
        public static new BICheckVersionReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BICheckVersionReturn>(pRet, pLang);
        }
    }
}
