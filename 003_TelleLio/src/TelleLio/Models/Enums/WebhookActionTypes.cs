/*
 * Webhook action strings of the form OBJECT:EVENT, with IsValid checking a string against them.
 */
using System;
using System.Linq;

namespace TelleLio.Models.Enums
{
    public static class WebhookActionTypes
    {
        public static readonly string ANSWERCOMPLETED = "ANSWER:COMPLETED";
        public static readonly string FORMPUBLISHED = "FORM:PUBLISHED";
        public static readonly string FORMUNPUBLISHED = "FORM:UNPUBLISHED";
        /// <summary>
        /// Reflection over every public static field, compared ignoring case: answer:completed
        /// passes, null returns false.
        /// </summary>
        public static bool IsValid(string str) => typeof(WebhookActionTypes).GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public).Select(s => s.GetValue(s).ToString()).Any(a => a.Equals(str, StringComparison.OrdinalIgnoreCase));
    }
}
