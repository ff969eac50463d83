/*
 * Service return that wraps several appointment returns in one list, empty on construction;
 * FromCoreReturn builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIIntAppointmentReturn : GenericSvcReturn<BIIntAppointmentReturn>
    {
        public BIIntAppointmentReturn()
        {
            Returns = new List<BIAppointmentReturn>();
        }

        public List<BIAppointmentReturn> Returns { get; set; }

        public static new BIIntAppointmentReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIIntAppointmentReturn>(pRet, pLang);
        }
    }
}
