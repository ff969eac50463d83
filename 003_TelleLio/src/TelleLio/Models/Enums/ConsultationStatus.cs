namespace TelleLio.Models.Enums
{
	/// <summary>
	/// Status codes 0 to 5 (0, Sent, is a draft not yet submitted); static, not const, so no switch labels.
	/// </summary>
	public class ConsultationStatus
    {
        public static long Sent = 0;
        public static long Approved = 1;
        public static long Rejected = 2;
        public static long Pending = 3;
        public static long Edited = 4;
        public static long Completed = 5;
    }
}
