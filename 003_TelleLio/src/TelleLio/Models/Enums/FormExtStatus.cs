/*
 * Form status strings, with IsValid checking a value against them.
 */
using System;
using System.Linq;

namespace TelleLio.Models.Enums
{
	public static class FormExtStatus
	{

		/// <summary>
		/// Reads every public static field by reflection and compares ignoring case, so published
		/// passes; null returns false.
		/// </summary>
		public static bool IsValid(string str) => typeof(FormExtStatus).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Select(s => s.GetValue(s).ToString()).Any(a => a.Equals(str, StringComparison.OrdinalIgnoreCase));

        public static readonly string DRAFT = "Draft";
        public static readonly string PUBLISHED = "Published";
        public static readonly string UNPUBLISHED = "Unpublished";
        public static readonly string DELETED = "Deleted";
    }
}
