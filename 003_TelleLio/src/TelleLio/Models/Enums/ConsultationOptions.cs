/*
 * One-letter consultation codes: N none, R required, O optional.
 */
namespace TelleLio.Models.Enums
{
	public class ConsultationOptions
    {
        public static string NoConsultation = "N";
        public static string RequiredConsultation = "R";
        public static string OptionalConsultation = "O";
    }
}
