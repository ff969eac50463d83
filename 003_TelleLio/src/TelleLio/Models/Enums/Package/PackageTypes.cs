/*
 * Package kind codes: P for package, M for membership.
 */
namespace TelleLio.Models.Enums.Package
{
    public class PackageTypes
    {
        public static string Package = "P";
        public static string Membership = "M";
    }
}
