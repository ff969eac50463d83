/*
 * Service return that carries a list of BIActivityHistory entries, empty on construction;
 * FromCoreReturn hides the base method and builds this typed return from a CoreReturn and language
 * code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIActivityHistoryReturn : GenericSvcReturn<BIActivityHistoryReturn>
    {
        public BIActivityHistoryReturn()
        {
            History = new List<BIActivityHistory>();
        }

        public List<BIActivityHistory> History { get; set; }
        public static new BIActivityHistoryReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIActivityHistoryReturn>(pRet, pLang);
        }
    }
}
