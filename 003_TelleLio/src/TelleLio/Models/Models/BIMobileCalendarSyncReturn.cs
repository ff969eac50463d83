/*
 * Service return for calendar sync that holds upcoming and cancelled appointments as two separate
 * lists, both empty on construction; FromCoreReturn builds this typed return from a CoreReturn and
 * language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIMobileCalendarSyncReturn : GenericSvcReturn<BIMobileCalendarSyncReturn>
    {
        public BIMobileCalendarSyncReturn()
        {
            UpcomingAppointments = new List<BICalSyncAppointment>();
            CancelledAppointments = new List<BICalSyncAppointment>();
        }

        public List<BICalSyncAppointment> UpcomingAppointments { get; set; }
        public List<BICalSyncAppointment> CancelledAppointments { get; set; }
        public static new BIMobileCalendarSyncReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIMobileCalendarSyncReturn>(pRet, pLang);
        }
    }
}
