// Stand-in of java.util (stubs/Android): Calendar over DateTime, Locale, TimeZone.
namespace Java.Util
{
	public enum CalendarField
	{
		Era = 0,
		Year = 1,
		Month = 2,
		WeekOfYear = 3,
		Date = 5,
		DayOfMonth = 5,
		DayOfYear = 6,
		DayOfWeek = 7,
		AmPm = 9,
		Hour = 10,
		HourOfDay = 11,
		Minute = 12,
		Second = 13,
		Millisecond = 14,
	}

	public class Calendar : Java.Lang.Object
	{
		DateTime mValue = DateTime.Now;
		public static Calendar Instance => new Calendar();
		/// <summary>
		/// Zone and locale are ignored here; Java's getInstance uses them.
		/// </summary>
		public static Calendar GetInstance(TimeZone zone) => new Calendar();
		public static Calendar GetInstance(Locale locale) => new Calendar();
		public long TimeInMillis
		{
			get => new DateTimeOffset(mValue).ToUnixTimeMilliseconds();
			set => mValue = DateTimeOffset.FromUnixTimeMilliseconds(value).LocalDateTime;
		}

		/// <summary>
		/// Era and WeekOfYear give 0 in this stub, unlike Java, which computes them.
		/// </summary>
		public int Get(CalendarField field) => field switch
		{
			CalendarField.Year => mValue.Year,
			CalendarField.Month => mValue.Month - 1,
			CalendarField.Date => mValue.Day,
			CalendarField.DayOfYear => mValue.DayOfYear,
			CalendarField.DayOfWeek => (int)mValue.DayOfWeek + 1,
			CalendarField.AmPm => mValue.Hour < 12 ? 0 : 1,
			CalendarField.Hour => mValue.Hour % 12,
			CalendarField.HourOfDay => mValue.Hour,
			CalendarField.Minute => mValue.Minute,
			CalendarField.Second => mValue.Second,
			CalendarField.Millisecond => mValue.Millisecond,
			_ => 0,
		};

		/// <summary>
		/// Unlisted fields are ignored here; Java sets any field.
		/// </summary>
		public void Set(CalendarField field, int value)
		{
			var v = mValue;
			mValue = field switch
			{
				CalendarField.Year => v.AddYears(value - v.Year),
				CalendarField.Month => v.AddMonths(value - (v.Month - 1)),
				CalendarField.Date => v.AddDays(value - v.Day),
				CalendarField.HourOfDay => v.AddHours(value - v.Hour),
				CalendarField.Hour => v.AddHours(value - v.Hour % 12),
				CalendarField.Minute => v.AddMinutes(value - v.Minute),
				CalendarField.Second => v.AddSeconds(value - v.Second),
				CalendarField.Millisecond => v.AddMilliseconds(value - v.Millisecond),
				_ => v,
			};
		}

		public void Set(int year, int month, int date) { Set(CalendarField.Year, year); Set(CalendarField.Month, month); Set(CalendarField.Date, date); }
		public void Add(CalendarField field, int amount) => Set(field, Get(field) + amount);
	}

	public class TimeZone : Java.Lang.Object
	{
		public static TimeZone Default => new TimeZone { ID = TimeZoneInfo.Local.Id };
		public string ID { get; set; }
		public static TimeZone GetTimeZone(string id) => new TimeZone { ID = id };
	}

	public class Locale : Java.Lang.Object
	{
		public Locale(string language) { Language = language; }
		public Locale(string language, string country) { Language = language; Country = country; }
		public static Locale Default
		{
			get
			{
				var c = System.Globalization.CultureInfo.CurrentUICulture;
				return new Locale(c.TwoLetterISOLanguageName == "iv" ? "en" : c.TwoLetterISOLanguageName, c.Name.Contains('-') ? c.Name.Split('-').Last() : "");
			}
		}
		public static Locale English => new Locale("en");
		public static Locale Us => new Locale("en", "US");
		public string Language { get; }
		public string Country { get; } = "";
		public string DisplayLanguage => new System.Globalization.CultureInfo(Language).EnglishName;
		public static void SetDefault(Locale locale) => System.Globalization.CultureInfo.DefaultThreadCurrentUICulture = System.Globalization.CultureInfo.CurrentUICulture = new System.Globalization.CultureInfo(locale.Language); // process-wide, as on Android
		public override string ToString() => string.IsNullOrEmpty(Country) ? Language : Language + "_" + Country;
	}
}

namespace Java.Util.Jar
{
	public class Attributes : Java.Lang.Object
	{
	}
}
