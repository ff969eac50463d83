using SharedCore.CustomControls;

namespace SharedCore.Helper
{
    /// <summary>
    /// A web form shown in a wizard: its page, position and url, and whether it validated and was submitted.
    /// </summary>
    public class FormValidationItem
    {
        public FormExtPageCS PageInstance { get; set; }
        public long Index { get; set; }
        public string FormUrl { get; set; }
        public bool IsValid { get; set; }
        public bool IsSubmitted { get; set; }
    }
}
