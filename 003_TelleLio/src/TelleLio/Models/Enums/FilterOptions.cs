/*
 * Filter kind ids: 1 for text, 2 for a period in days.
 */
namespace TelleLio.Models.Enums
{
	public class FilterOptions
    {
        public static long Text = 1;
	public static long PeriodDays = 2;
    }
}
