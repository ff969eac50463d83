/*
 * Callback contract for updating an appointment item that is passed by reference.
 */
using SharedCore.Domain;

namespace TelleLio.AndroidNS.Delegates
{
    public interface IAppointmentUpdateDetailsDelegate
    {
        void UpdateAppointment(ref APPAppointmentItem pItem);

    }
}
