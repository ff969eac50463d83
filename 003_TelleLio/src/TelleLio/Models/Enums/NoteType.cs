/*
 * Note kind codes: N for a note, SI for a special instruction.
 */
namespace TelleLio.Models.Enums
{
    public class NoteType
    {
        public static string Note = "N";
        public static string SpecialInstruction = "SI";

    }

}
