/*
 * Service return that adds a list of conflict messages, empty on construction, and a
 * FromCoreReturn that builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIAvailabilityReturn : GenericSvcReturn<BIAvailabilityReturn>
    {
        public BIAvailabilityReturn()
        {
            Conflicts = new List<string>();
        }
        public List<string> Conflicts { get; set; }
        public static new BIAvailabilityReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIAvailabilityReturn>(pRet, pLang);
        }
    }
}
