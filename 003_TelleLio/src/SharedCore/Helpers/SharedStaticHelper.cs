/*
 * Static conversions between text and times, durations, dates and numbers, plus week arithmetic,
 * XML key-value parsing, elapsed-time phrases and an email check. Several parsers fall back
 * instead of throwing: JsonStringToTimeSpan returns null, ToDateTime retries with
 * DateTime.TryParse, and GetDecimalValue returns 0. Locale returns the current culture, which
 * StringFormatHelper reads for its date text.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Globalization;
using System.Net.Mail;
using Newtonsoft.Json;

namespace SharedCore.Helpers
{
	public static class SharedStaticHelper
	{
		/// <summary>
		/// A zero or negative span gives an empty string. Otherwise leading zero units are dropped,
		/// so 1 h 5 min 9 s gives "01:05:09" and 75 s gives "01:15".
		/// </summary>
		public static string TimeSpanToString(TimeSpan ts)
		{
			string rvalue = "";
			if (ts.TotalSeconds > 0)
			{
				if (ts.Days > 0)
				{
					rvalue = String.Format("{0:D2}:{1:D2}:{2:D2}:{3:D2}", ts.Days, ts.Hours, ts.Minutes, ts.Seconds);
				}
				else if (ts.Hours > 0)
				{
					rvalue = String.Format("{0:D2}:{1:D2}:{2:D2}", ts.Hours, ts.Minutes, ts.Seconds);
				}
				else
				{
					rvalue = String.Format("{0:D2}:{1:D2}", ts.Minutes, ts.Seconds);
				}
			}


			return rvalue;
		}


		/// <summary>
		/// Maps each ISO currency code to its symbol across all cultures. Cultures for which
		/// RegionInfo throws are skipped, and a later culture overwrites an earlier one that has
		/// the same code.
		/// </summary>
		private static IDictionary<string, string> GetCurrencySymbols()
		{
			Dictionary<string, string> rvalue = new Dictionary<string, string>();
			foreach (System.Globalization.CultureInfo culture in CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures))
			{
				try
				{
					RegionInfo region = new RegionInfo(culture.Name);
					rvalue[region.ISOCurrencySymbol] = region.CurrencySymbol;
				}
				catch
				{

				}
			}
			return rvalue;
		}

		/// <summary>
		/// Reads 12-hour text such as "2:30 PM" as 14:30, using the current culture's AM/PM
		/// designators; any other shape throws FormatException.
		/// </summary>
		public static TimeSpan StringToTimeSpan(string str)
		{
			return DateTime.ParseExact(str, "h:mm tt", null).TimeOfDay;
		}
		/// <summary>
		/// Text not starting with "PT" goes to TimeSpan.Parse. PT text is rebuilt with a 0 for each
		/// missing H, M or S part, so all three slices below exist. For example, "PT1H30M" becomes
		/// "PT1H30M0S", which gives 1:30:00. Any exception ends in a null return.
		/// </summary>
		public static TimeSpan?JsonStringToTimeSpan(string val)
		{
			try
			{
				string sFormated = "PT";

				string sNeg = "";
				if (!val.StartsWith("PT"))
				{
					return TimeSpan.Parse(val);
				}

				if (val.StartsWith("-"))
				{
					sNeg = "-";
					val = val.Substring(1);
				}

				int H = val.IndexOf("H");
				int M = val.IndexOf("M");
				int S = val.IndexOf("S");

				if (H == -1)
				{
					sFormated += "0" + "H";
				}
				else
				{
					sFormated += val.Substring(2, H - 2) + "H";
				}

				H = sFormated.IndexOf("H");
				if (M == -1)
				{
					sFormated += "0" + "M";
				}
				else
				{
					if (val.IndexOf("H") == -1)
					{
						sFormated += val.Substring(2, M - 2) + "M";
					}
					else if (val.IndexOf("H") != -1)
					{
						// H here is its index in sFormated, which matches its index in val because
						// the hours part was copied unchanged.
						sFormated += val.Substring(H + 1, (M - H - 1)) + "M";
					}
				}

				M = sFormated.IndexOf("M");


				if (S == -1)
				{
					sFormated += "0" + "S";
				}
				else
				{
					if (val.IndexOf("H") == -1 && val.IndexOf("M") == -1)
					{
						sFormated += val.Substring(2, S - 2) + "S";
					}
					else
					{
						int start = Math.Max(val.IndexOf("H"), val.IndexOf("M")) + 1;
						sFormated += val.Substring(start, S - start) + "S";
					}
				}

				S = sFormated.IndexOf("S");

				int iH = 0;
				if (H != -1 && (!int.TryParse(sFormated.Substring(2, H - 2), out iH)))
				{
					throw new JsonSerializationException("H could not be converted to Int32");
				}

				int iM = 0;
				if (M != -1 && !int.TryParse(sFormated.Substring(H + 1, (M - H - 1)), out iM))
				{
					throw new JsonSerializationException("M could not be converted to Int32");
				}

				int iS = 0;
				if (S != -1 && !int.TryParse(sFormated.Substring(M + 1, (S - M - 1)), out iS))
				{
					throw new JsonSerializationException("S could not be converted to Int32");
				}

				if (sNeg.Equals("-"))
				{
					iH *= -1;
				}



				return new TimeSpan(iH, iM, iS);
			}
			catch (Exception)
			{

			}
			return null;
		}



		public static string GetNumbersOnly(string pTxt)
		{
			if (String.IsNullOrWhiteSpace(pTxt))
			{
				return "";
			}

			// Keeps only digits and dots, so "$1,234.50" becomes "1234.50". Minus signs are
			// removed as well.
			return System.Text.RegularExpressions.Regex.Replace(pTxt, @"[^.0-9]", "");

		}

		/// <summary>
		/// Tries the current culture's currency format first. If that fails, it strips everything
		/// but digits, dots and minus signs and parses with the invariant culture, and an exception
		/// from that second parse propagates. Blank text gives 0.
		/// </summary>
		public static decimal ToDecimalFromMoneyFormattedDecimal(this string s)
		{
			decimal rValue = 0;

			if (!String.IsNullOrWhiteSpace(s))
			{
				try
				{
					rValue = decimal.Parse(s, NumberStyles.Currency);
				}
				catch(Exception)
				{
					rValue = decimal.Parse(System.Text.RegularExpressions.Regex.Replace(s, @"[^\d.-]", ""), System.Globalization.CultureInfo.InvariantCulture);
				}
				
			}
			return rValue;

		}

		public static decimal GetDecimalValue(string pTxt)
		{
			decimal rValue = 0;

			string numbers = GetNumbersOnly(pTxt);

			if (!String.IsNullOrEmpty(numbers))
			{
				// A failed parse, such as "1.2.3", leaves rValue at 0.
				decimal.TryParse(numbers, NumberStyles.Number, CultureInfo.InvariantCulture, out rValue);
			}

			return rValue;
		}

		/// <summary>
		/// Splits on 'T' into a date part (year, month, day, in that order) and a time part (hour,
		/// minute, optional second, then an optional fraction). The fraction is read as whole
		/// milliseconds, so ",5" gives 5 ms. Any exception, such as a missing day or minute part,
		/// falls back to DateTime.TryParse, which gives the default DateTime if it also fails.
		/// </summary>
		public static DateTime ToDateTime(
		this string datetime,
		char dateSpliter = '-',
		char timeSpliter = ':',
		char millisecondSpliter = ',')
		{
			try
			{
				datetime = datetime.Trim();
				datetime = datetime.Replace("  ", " ");

				string[] dts = datetime.Split('T');
				string[] d = dts[0].Split(dateSpliter);

				int year = int.Parse(d[0]);
				int month = int.Parse(d[1]);
				int day = int.Parse(d[2]);

				int hour = 0;
				int minute = 0;
				int second = 0;
				int millisecond = 0;

				if (dts.Length == 2)
				{
					string[] tms = dts[1].Split(millisecondSpliter);

					string[] tsm = tms[0].Split(timeSpliter);
					Int32.TryParse(tsm[0], out hour);
					Int32.TryParse(tsm[1], out minute);

					if (tsm.Length == 3)
					{
						Int32.TryParse(tsm[2], out second);
					}

					if (tms.Length == 2)
					{
						Int32.TryParse(tms[1], out millisecond);
					}
				}
				return new DateTime(year, month, day, hour, minute, second, millisecond);
			}
			catch (Exception)
			{
				DateTime lolasdasdasdasdas = new DateTime();
				DateTime.TryParse(datetime, out lolasdasdasdasdas);
				return lolasdasdasdasdas;
			}
		}


		public static DateTime GetFirstWeekDay(int year, int month, DayOfWeek dayOfWeek)
		{
			// The first seven days of any month hold each weekday exactly once, so First always
			// finds a match for a valid year and month.
			return Enumerable.Range(1, 7)
			  .Select(day => new DateTime(year, month, day)) //Project the days
		  	.First(dateTime => dateTime.DayOfWeek == dayOfWeek); //Get the first occurence
		}


		/// <summary>
		/// Steps back one day at a time, at most six, to the culture's first day of the week. The
		/// time of day is dropped.
		/// </summary>
		public static DateTime GetFirstDayOfWeek(DateTime dayInWeek, CultureInfo cultureInfo)
		{
			DayOfWeek firstDayOfWeek = cultureInfo.DateTimeFormat.FirstDayOfWeek;
			DateTime firstDayInWeek = dayInWeek.Date;
			while (firstDayInWeek.DayOfWeek != firstDayOfWeek)
				firstDayInWeek = firstDayInWeek.AddDays(-1);

			return firstDayInWeek;
		}


		/// <summary>
		/// Expects a root whose Key children each hold a Name and a Value. Zip pairs the nth Name
		/// with the nth Value across all keys and drops unmatched extras; ToDictionary throws on a
		/// repeated name.
		/// </summary>
		public static IDictionary<string, string> XmlToDictionary(string data)
		{
			var xml = XElement.Parse(data);

			IEnumerable<string> keys = from n in xml.Elements("Key").Elements("Name") select n.Value;
			IEnumerable<string> vals = from v in xml.Elements("Key").Elements("Value") select v.Value;
			return keys.Zip(vals, (k, v) => new { k, v })
					   .ToDictionary(item => item.k, item => item.v);


		}

		/// <summary>
		/// Picks the largest unit whose threshold is passed and truncates the count. So 400 days
		/// gives 1 with the YearsAgo text, and exactly 24 hours falls through to 24 with HoursAgo.
		/// One second or less, or a future date, gives an empty string.
		/// </summary>
		public static string GetElapsedDateString(DateTime since, object context)
		{
			string rvalue = "";

			var interval = DateTime.Now - since;

			if (interval.TotalDays > 365)
			{
				rvalue = ((int)(interval.TotalDays / 365)).ToString() + " " + LanguageHelper.GetStringShared("YearsAgo", context);
			}
			else if (interval.TotalDays > 30)
			{
				rvalue = ((int)(interval.TotalDays / 30)).ToString() + " " + LanguageHelper.GetStringShared("MonthsAgo", context);
			}
			else if (interval.TotalDays > 7)
			{
				rvalue = ((int)(interval.TotalDays / 7)).ToString() + " " + LanguageHelper.GetStringShared("WeeksAgo", context);
			}
			else if (interval.TotalHours > 24)
			{
				rvalue = ((int)(interval.TotalHours / 24)).ToString() + " " + LanguageHelper.GetStringShared("DaysAgo", context);
			}
			else if (interval.TotalMinutes > 60)
			{
				rvalue = ((int)(interval.TotalMinutes / 60)).ToString() + " " + LanguageHelper.GetStringShared("HoursAgo", context);
			}
			else if (interval.TotalSeconds > 60)
			{
				rvalue = ((int)(interval.TotalSeconds / 60)).ToString() + " " + LanguageHelper.GetStringShared("MinutesAgo", context);
			}
			else if (interval.TotalMilliseconds > 1000)
			{
				rvalue = ((int)(interval.TotalMilliseconds / 1000)).ToString() + " " + LanguageHelper.GetStringShared("SecondsAgo", context);
			}

			return rvalue;
		}



		/// <summary>
		/// Returns true only if MailAddress parses the text and gives back exactly the same
		/// address. A display name with the address in angle brackets returns false, and so do null
		/// and empty text.
		/// </summary>
		public static bool IsValidEmail(string email)
		{
			try
			{
				var addr = new MailAddress(email);
				return addr.Address == email;
			}
			catch
			{
				return false;
			}
		}

		public static CultureInfo  Locale()
		{
			return CultureInfo.CurrentCulture;
		}
    }


}
