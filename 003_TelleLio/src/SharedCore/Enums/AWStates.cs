/*
 * Appointment-flow states numbered 1 to 6, so a default value of 0 has no name.
 */
namespace SharedCore.Enums
{
	public enum AWStates
	{
		CreateServiceAppointment = 1,
		CreateAddServiceAppointment = 2,
		RescheduleServiceAppointment = 3,
		CreateClassApointment = 4,
		CreateInAppConsulation = 5,
		CreateInStoreConsultationAppointment = 6
	}
}
