/*
 * Source ids 1 to 4: App, Widget, SMS and Email, as static fields.
 */
namespace TelleLio.Models.Enums
{
    public class AppointmentSubStatusSource
    {
        public static long App = 1;
        public static long Widget = 2;
        public static long SMS = 3;
        public static long Email = 4;
    }
}
