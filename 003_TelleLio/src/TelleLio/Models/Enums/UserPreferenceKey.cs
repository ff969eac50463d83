/*
 * Preference key strings GENDER and EXCLSTAFF, as static fields.
 */
namespace TelleLio.Models.Enums
{
    public class UserPreferenceKey
    {
        public static string Gender = "GENDER";
        public static string ExcludeStaff = "EXCLSTAFF";
    }

}
