/*
 * Formats dates, times, durations, money and phone numbers as display text, using the culture from
 * SharedStaticHelper.Locale and the localized labels. The two public static currency fields are
 * shared mutable state: setting them changes every later GetCurrency result.
 */
using System;
using System.Linq;
using System.Text;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;

namespace SharedCore.Helpers
{
	public static class StringFormatHelper
	{
		/// <summary>
		/// These hold their defaults until changed; only the symbol is read in this class.
		/// </summary>
		public static string mCompanyCurrencyCode = "CAD";
		public static string mCompanyCurrencySymbol = "$";


		public static string GetJsonFormatString(DateTime pDate)
		{

			DateTime Jan1970 = new DateTime(1970, 1, 1);
		    // Counts milliseconds since the Unix epoch and ignores pDate's Kind, so one second
		    // after the epoch gives "/Date(1000)/".
		    long javaTimeStamp = (pDate.Ticks - Jan1970.Ticks) / TimeSpan.TicksPerMillisecond;

			return string.Format(@"/Date({0})/", javaTimeStamp);
		}



		/// <summary>
		/// Each '9' in mask takes the next digit, and every other mask character is copied. Spare
		/// digits are dropped, and '9' slots beyond the last digit are skipped. For example,
		/// "1234567890" with mask "(999) 999-9999" gives "(123) 456-7890". With no digits, phone is
		/// returned unchanged.
		/// </summary>
		public static string FormatPhoneFromMask(string phone, string mask)
		{
			string rvalue = phone;


			// Filters out the dots that GetNumbersOnly keeps.
			string numbers = new string((SharedStaticHelper.GetNumbersOnly(phone) ?? "").Where(ch => ch >= '0' && ch <= '9').ToArray());

			if (!String.IsNullOrWhiteSpace(numbers))
			{
				StringBuilder stbl = new StringBuilder();

				int index = 0;
				foreach (var c in mask)
				{
					if (c == '9')
					{
						if (numbers.Length > index)
						{
							stbl.Append(numbers[index]);
							++index;
						}
					}
					else
					{
						stbl.Append(c);
					}
				}

				rvalue = stbl.ToString();
			}


			return rvalue;
		}


		///////////////////////////////////////////////
		// format string functions
		public static string GetCurrency(this decimal pDecimal)
		{
			// N2 follows the current culture, so 1234.5 gives "$1,234.50" under English cultures.
			return mCompanyCurrencySymbol + pDecimal.ToString("N2");
		}

		/// <summary>
		/// Takes minutes: 45 gives "45 min", exactly 60 gives "1 hr", and 125 gives "2 hrs 5 min".
		/// </summary>
		public static string GetTimeLength(this long pTime)
		{
			string rvalue = "0 min";

			if (pTime >= 60) // more than 1 hour
			{
				double rawtime = pTime / 60.0;
				//create the hour text
				if (rawtime > 1)
				{
					string hour = Math.Floor(rawtime).ToString();
					if (rawtime == 1)
					{
						hour += " hr";
					}
					else
					{
						hour += " hrs";
					}

					// The leftover minutes come from the fractional hours and are rounded to the
					// nearest minute.
					double dleftover = (rawtime - Math.Floor(rawtime)) * 60;
					if (dleftover > 0)
					{
						string minute = Math.Floor(Math.Round(dleftover)) + " min";
						rvalue = hour + " " + minute;
					}
					else
					{
						rvalue = hour;
					}
				}
				else
				{
					rvalue = "1 hr";
				}
			}
			else
			{
				rvalue = pTime.ToString() + " min";
			}

			return rvalue;

		}


		/// <summary>
		/// Adds the span to DateTime.MinValue, so 13:05 gives "1:05 PM". Spans of a day or more
		/// wrap around, and negative spans throw.
		/// </summary>
		public static string Get12HrTime(this TimeSpan pTime)
		{
			var dt = DateTime.MinValue.Add(pTime);
			return dt.ToString("h:mm tt");
		}

		/// <summary>
		/// Thresholds use the absolute span, but the counts use the span's signed components. Under
		/// 60 s, a seconds component of exactly 1 gives the now label. A 3 h 10 min span gives the
		/// hours format with 3, and 30 days or more gives the full date. Only the yesterday label
		/// keeps its case.
		/// </summary>
		public static string GetRelativeTime(DateTime pDate)
		{
			var spn = new TimeSpan(DateTime.Now.Ticks - pDate.Ticks);
			double seconds = Math.Abs(spn.TotalSeconds);

			if (seconds < 60)
			{
				if (spn.Seconds != 1)
				{
					return string.Format(Labels.common_secondsAgo_format.ToLower(), spn.Seconds);
				}
				else
				{
					return Labels.common_now.ToLower();
				}
			}
			if (seconds < 120)
			{
				return Labels.common_oneMinuteAgo.ToLower();
			}
			if (seconds < 45 * 60)
			{
				return string.Format(Labels.common_minutesAgo_format.ToLower(), spn.Minutes);
			}
			if (seconds < 90 * 60)
			{
				return Labels.common_oneHourAgo.ToLower();
			}
			if (seconds < 24 * 60 * 60)
			{
				return string.Format(Labels.common_hoursAgo_format.ToLower(), spn.Hours);
			}

			if (seconds < 48 * 60 * 60)
			{
				return Labels.common_yesterday;
			}
			if (seconds < 30 * 24 * 60 * 60)
			{
				return string.Format(Labels.common_daysAgo_format.ToLower(), spn.Days);
			}


			return GetFullDate(pDate);


		}

		public static string GetDayOfWeek(DateTime pDate)
		{
			var  info = SharedStaticHelper.Locale();
			return info.DateTimeFormat.GetDayName(pDate.DayOfWeek);
		}

		public static string GetWeekdayMonthDayShort(DateTime pDate)
		{
			var info = SharedStaticHelper.Locale();
			// The year is added only for dates outside the current year.
			if (pDate.Year == DateTime.Now.Year)
			{
				return pDate.Date.ToString("ddd MMM dd", info);
			}
			return pDate.Date.ToString("ddd MMM dd, yyyy", info);
		}

		public static string GetFullDateAndTimeLine(DateTime pDate, TimeSpan pFrom, TimeSpan pTo)
		{
			var from = StringFormatHelper.Get12HrTime(pFrom);
			var to = StringFormatHelper.Get12HrTime(pTo);

			return from + " - " + to + ", " + GetWeekdayMonthDayShort(pDate);

		}



		public static string GetWeekdayMonthDayLong(this DateTime pDate)
		{
			var info = SharedStaticHelper.Locale();
			if (pDate.Year == DateTime.Now.Year)
			{
				return pDate.Date.ToString("dddd MMMM dd", info);
			}
			return pDate.Date.ToString("dddd MMMM dd, yyyy", info);
		}

		public static string GetFullDate(DateTime pDate)
		{
			var info = SharedStaticHelper.Locale();
			return pDate.Date.ToString("MMMM dd, yyyy", info); 
		}

		public static string GetMonthAndDay(this DateTime pDate)
		{
			var info = SharedStaticHelper.Locale();
			return pDate.Date.ToString("MMMM dd", info);
		}

		/// <summary>
		/// Today gives the 12-hour time and yesterday its label. Other dates in this year give
		/// month and day; dates in any other year give the full date.
		/// </summary>
		public static string GetActivityDateFormat(DateTime pDate)
		{
			string rvalue = "";
			if (pDate.Date == DateTime.Now.Date)
			{
				rvalue = StringFormatHelper.Get12HrTime(pDate.TimeOfDay);
			}
			else if (pDate.Date == DateTime.Now.Date.AddDays(-1))
			{
				rvalue = Labels.common_yesterday;
			}
			else
			{
				if (pDate.Date.Year == DateTime.Now.Date.Year)
				{
					rvalue = GetMonthAndDay(pDate);
				}
				else
				{
					rvalue = GetFullDate(pDate);
				}
			}

			return rvalue;
		}
	}


}
