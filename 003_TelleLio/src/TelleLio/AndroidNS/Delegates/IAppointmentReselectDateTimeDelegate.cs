/*
 * Callback contract for reselecting an appointment's date and time: it supplies the original
 * start, item and booking bypass flag, and receives the chosen availability.
 */
using SharedCore.Domain;
using System;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS.Delegates
{
    public interface IAppointmentReselectDateTimeDelegate
    {
        DateTime OriginalStartDate { get;}

        void ReselectedAvailability(DateTime pDate, BIAvailability pTime);

        APPAppointmentItem ReselectRequestItem { get;}

        bool ShouldBypassCanBook { get;  }

        
    }
}
