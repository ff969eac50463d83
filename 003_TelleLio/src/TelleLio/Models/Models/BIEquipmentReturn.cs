/*
 * Service return carrying an equipment list, empty on construction; FromCoreReturn builds this
 * typed return from a CoreReturn and language code.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIEquipmentReturn : GenericSvcReturn<BIEquipmentReturn>
    {
        public BIEquipmentReturn()
        {
            Equipment = new List<BIEquipment>();
        }

        public List<BIEquipment> Equipment { get; set; }
        public static new BIEquipmentReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIEquipmentReturn>(pRet, pLang);
        }
    }
}
