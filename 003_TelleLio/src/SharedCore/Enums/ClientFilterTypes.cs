/*
 * Client filter kinds stored as long and numbered 1 to 4, with no zero member.
 */
namespace SharedCore.Enums
{
    public enum ClientFilterTypes : long
    {
        ByService = 1,
        ByLoyalty = 2,
        ByInactivity = 3,
        ByRegistrationDate = 4
    }
}
