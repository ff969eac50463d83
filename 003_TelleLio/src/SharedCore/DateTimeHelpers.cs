/*
 * Converts DateTime values into the clock time of a chosen time zone and counts whole-month gaps
 * between dates. The string overload of ToSpecificTimeZone first turns a short zone code into a
 * Windows zone ID through TZLookup. If the system rejects that ID, it retries with the IANA ID
 * from GetIANATimeZone, so the same codes work with either kind of zone database. Codes that
 * neither table knows pass through unchanged, so a full zone ID also works when the platform
 * accepts it.
 */
using System;

using Newtonsoft.Json;

using TelleLio.Models.Models;
using SharedCore;

namespace SharedCore
{
    #region Helper Extentions
    public static class DateTimeHelpers
    {
        /// <summary>
        /// Moves the instant to UTC and adds the zone's offset for it. ToUniversalTime treats Local
        /// and Unspecified values as local time. The result keeps the Utc kind even though it holds
        /// the zone's clock time.
        /// </summary>
        public static DateTime ToSpecificTimeZone(this DateTime source, TimeZoneInfo timeZone)
        {
            var offset = timeZone.GetUtcOffset(source);
            return source.ToUniversalTime() + offset;
        }

        public static DateTime ToSpecificTimeZone(this DateTime source, string timeZone)
        {
            TimeZoneInfo currentTimeZone = null;
            // Any exception from the Windows-ID attempt sends control to the IANA fallback. That
            // includes the NullReferenceException a null code raises inside TZLookup. An exception
            // thrown by the fallback is not caught and reaches the caller.
            try
            {
                currentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(TZLookup(timeZone));
            }
            catch (Exception)
            {
                // AWST, ACST and AEST have no entry in TZLookup, so they reach the first lookup
                // unchanged and are mapped to an Australian IANA zone only here.
                currentTimeZone = TimeZoneInfo.FindSystemTimeZoneById(GetIANATimeZone(timeZone));
            }

            // The offset is taken for the source instant, so the zone's daylight saving rules
            // apply at that moment.
            var offset = currentTimeZone.GetUtcOffset(source);

            return source.ToUniversalTime() + offset;
        }

        /// <summary>
        /// Matches codes with a case-insensitive, current-culture comparison, so "est" or "CHST"
        /// also match. Similar codes such as EST and ET, or CST and CT, resolve to different zones,
        /// so any change here must be checked against the matching entry in TZLookup.
        /// </summary>
        public static string GetIANATimeZone(string pAbberviatedTimeZone)
        {
            if (pAbberviatedTimeZone.Equals("EST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Toronto";

            if (pAbberviatedTimeZone.Equals("ET", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Panama";

            if (pAbberviatedTimeZone.Equals("PST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Vancouver";

            if (pAbberviatedTimeZone.Equals("MST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Denver";

            if (pAbberviatedTimeZone.Equals("MT", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Phoenix";

            if (pAbberviatedTimeZone.Equals("CST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Chicago";

            if (pAbberviatedTimeZone.Equals("CT", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Regina";

            if (pAbberviatedTimeZone.Equals("AST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/Halifax";

            if (pAbberviatedTimeZone.Equals("AT", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/St_Thomas";

            if (pAbberviatedTimeZone.Equals("HST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Pacific/Honolulu";

            if (pAbberviatedTimeZone.Equals("NST", System.StringComparison.CurrentCultureIgnoreCase))
                return "America/St_Johns";

            if (pAbberviatedTimeZone.Equals("AKST", System.StringComparison.CurrentCultureIgnoreCase))
                return "US/Alaska";

            if (pAbberviatedTimeZone.Equals("AWST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Australia/Perth";

            if (pAbberviatedTimeZone.Equals("ACST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Australia/Darwin";

            if (pAbberviatedTimeZone.Equals("AEST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Australia/Brisbane";

            if (pAbberviatedTimeZone.Equals("SST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Pacific/Samoa";

            if (pAbberviatedTimeZone.Equals("ChST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Pacific/Guam";

            // Unknown codes come back unchanged; a null code throws on the first Equals call.
            return pAbberviatedTimeZone;
        }

        /// <summary>
        /// Windows-ID table used for the first lookup attempt, with the same codes as
        /// GetIANATimeZone except the three Australian ones. Unknown codes are returned unchanged
        /// so the caller's fallback can still try them.
        /// </summary>
        private static string TZLookup(string shortCode)
        {

            if (shortCode.Equals("EST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Eastern Standard Time";

            if (shortCode.Equals("ET", System.StringComparison.CurrentCultureIgnoreCase))
                return "SA Pacific Standard Time";

            if (shortCode.Equals("PST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Pacific Standard Time";

            if (shortCode.Equals("MST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Mountain Standard Time";

            if (shortCode.Equals("MT", System.StringComparison.CurrentCultureIgnoreCase))
                return "US Mountain Standard Time";

            if (shortCode.Equals("CST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Central Standard Time";

            if (shortCode.Equals("CT", System.StringComparison.CurrentCultureIgnoreCase))
                return "Central America Standard Time";

            if (shortCode.Equals("AST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Atlantic Standard Time";

            if (shortCode.Equals("AT", System.StringComparison.CurrentCultureIgnoreCase))
                return "SA Western Standard Time";

            if (shortCode.Equals("HST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Hawaiian Standard Time";

            if (shortCode.Equals("NST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Newfoundland Standard Time";

            if (shortCode.Equals("AKST", System.StringComparison.CurrentCultureIgnoreCase))
                return "Alaskan Standard Time";

            if (shortCode.Equals("SST", System.StringComparison.CurrentCultureIgnoreCase))
                return "UTC-11";

            if (shortCode.Equals("ChST", System.StringComparison.CurrentCultureIgnoreCase))
                return "West Pacific Standard Time";

            return shortCode;
        }

		/// <summary>
		/// Counts calendar-month boundaries between two dates and ignores days and times. The
		/// result is non-negative whatever the argument order.
		/// </summary>
		public static int GetMonthDifference(DateTime startDate, DateTime endDate)
        {
            // Example: start in month 1 of year Y and end in month 3 of year Y+1 gives |12 × (−1)
            // + 1 − 3| = 14. The last day of one month and the first day of the next give 1.
            return Math.Abs((12 * (startDate.Year - endDate.Year)) + startDate.Month - endDate.Month);
        }

	}
    #endregion

}
