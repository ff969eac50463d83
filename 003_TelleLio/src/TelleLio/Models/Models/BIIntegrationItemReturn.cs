/*
 * Service return carrying a list of integration items, empty on construction; FromCoreReturn
 * builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIIntegrationItemReturn : GenericSvcReturn<BIIntegrationItemReturn>
    {
        public BIIntegrationItemReturn()
        {
            IntegrationItems = new List<BIIntegrationItem>();
        }

        public List<BIIntegrationItem> IntegrationItems { get; set; }
        public static new BIIntegrationItemReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIIntegrationItemReturn>(pRet, pLang);
        }
    }
}
