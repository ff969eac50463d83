/*
 * Platform ids for app links: 1 for Android, 2 for iOS.
 */
namespace TelleLio.Models.Enums
{
    public class AppLinkTypes
    {
        public const long Android = 1;
        public const long iOS = 2;
    }
}
