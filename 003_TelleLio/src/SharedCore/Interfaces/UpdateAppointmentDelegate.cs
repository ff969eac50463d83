/*
 * Callback that receives an appointment item after it has been updated.
 */
using SharedCore.Domain;

namespace SharedCore.Interfaces;

public interface UpdateAppointmentDelegate
{
	void AppointmentUpdated(APPAppointmentItem pItem);
}
