/*
 * Status strings for package cycle tracking, each equal to its field name.
 */
namespace TelleLio.Models.Enums.Package
{
    public class PackageCycleTrackingStatus
    {
        public static string Pending = "Pending";
        public static string Paid = "Paid";
        public static string Failed = "Failed";
        public static string Cancelled = "Cancelled";
    }
}
