/*
 * Adds Truncate, which cuts strings longer than maxChars and appends an ellipsis.
 */
namespace SharedCore
{
    public static class StringExtension
    {
        public static string Truncate(this string value, int maxChars)
        {
            return value.Length <= maxChars ? value : value.Substring(0, maxChars) + "...";
        }
    }
}
