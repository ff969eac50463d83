/*
 * Holds one named preference with a value and a display text, built directly or from a
 * BIUserPreference. APPUser keeps lists of these as JSON, and its update request sends only Name
 * and Value.
 */
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
    public class APPUserPreference
    {
        public string Name { get; set; }
        public string Value { get; set; }

        public string DisplayValue { get; set; }

        public APPUserPreference()
        {            
        }

        public APPUserPreference(string pName, string pValue, string pDisplayValue)
        {
            Name = pName;
            Value = pValue;
            DisplayValue = pDisplayValue;
        }

        public APPUserPreference(BIUserPreference pItem)
        {
            Name = pItem.Name;
            Value = pItem.Value;
            DisplayValue = pItem.DisplayValue;
        }
    }
}
