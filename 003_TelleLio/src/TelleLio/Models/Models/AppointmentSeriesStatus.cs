/*
 * Series booking states: Bookable, which is the 0 default, or Conflicted.
 */
namespace TelleLio.Models.Models
{
	public enum AppointmentSeriesStatus
	{
		Bookable,
		Conflicted
	}
}
