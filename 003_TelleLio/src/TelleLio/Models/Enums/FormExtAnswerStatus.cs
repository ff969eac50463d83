/*
 * Status strings for form answers, each equal to its field name and usable as switch labels.
 */
namespace TelleLio.Models.Enums
{
    public class FormExtAnswerStatus
    {
        public const string Created = "Created";
        public const string Started = "Started";
        public const string Submitted = "Submitted";
        public const string Expired = "Expired";
    }
}
