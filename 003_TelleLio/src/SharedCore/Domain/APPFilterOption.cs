/*
 * Holds one selectable filter value with its type, numeric value and label.
 */
namespace SharedCore.Domain
{
    public class APPFilterOption
    {
        public long OptionType { get; set; }
        public long Value { get; set; }
        public string Text { get; set; }

        public APPFilterOption() { }
    }
}
