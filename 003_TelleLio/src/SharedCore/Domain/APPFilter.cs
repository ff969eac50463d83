/*
 * Describes one filter with an id, a label, whether a custom option may be passed, and the options
 * chosen for it.
 */
using System.Collections.Generic;
using SharedCore.Enums;

namespace SharedCore.Domain
{
    public class APPFilter
    {
        public long Id { get; set; }
        public string Text { get; set; }
        public bool CanPassCustomOption { get; set; }
        public List<APPFilterOption> SelectedOptions { get; set; }

        /// <summary>
        /// Both constructors create SelectedOptions, so callers can add options without a null
        /// check.
        /// </summary>
        public APPFilter(long pId, string pText, bool pCanPassCustom)
        {
            SelectedOptions = new List<APPFilterOption>();
            Id = pId;
            Text = pText;
            CanPassCustomOption = pCanPassCustom;
        }

        public APPFilter()
        {
            SelectedOptions = new List<APPFilterOption>();
        }
    }
}
