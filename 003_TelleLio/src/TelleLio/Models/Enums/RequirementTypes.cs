/*
 * One-letter requirement codes as constants: A in-app, S in-store, P prerequisite, N not bookable.
 */
namespace TelleLio.Models.Enums
{
    public class RequirementTypes
    {
        public const string InApp = "A";
        public const string InStore = "S";
        public const string PreReq = "P";
        public const string NotBookable = "N";
    }
}
