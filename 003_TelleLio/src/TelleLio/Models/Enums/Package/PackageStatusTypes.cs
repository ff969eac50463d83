/*
 * Package status strings, each equal to its field name; static fields, so not usable as switch
 * labels.
 */
namespace TelleLio.Models.Enums.Package
{
    public class PackageStatusTypes
    {
        public static string Pending = "Pending";
        public static string Active = "Active";
        public static string Completed = "Completed";
        public static string Expired = "Expired";
        public static string Cancelled = "Cancelled";
    }
}
