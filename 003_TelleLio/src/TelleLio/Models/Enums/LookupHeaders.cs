/*
 * Lookup header names, with GetFieldValues building a name-to-value map of every public static
 * string field by reflection, which here gives COUNTRY to COUNTRY and TIMEZONE to TIMEZONE.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TelleLio.Models.Enums
{
	public class LookupHeaders
	{
		public static string COUNTRY = "COUNTRY";
		public static string TIMEZONE = "TIMEZONE";

		public static Dictionary<string, string> GetFieldValues()
			=> new LookupHeaders().GetType().GetFields(BindingFlags.Static | BindingFlags.Public)
			.Where(f => f.FieldType == typeof(string))
			.ToDictionary(f => f.Name, f => (string)f.GetValue(null)!);

	}
}
