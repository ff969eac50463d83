/*
 * Holds a user's identity, contact, authentication, role and loyalty values as plain settable
 * properties, with no behaviour beyond construction.
 */
namespace SharedCore.Domain
{
    public class BIAuthUser
    {
        public long CompanyId { get; set; }
        public string UniqueIdentifier { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string PhoneNumber { get; set; }
        public string UserName { get; set; }
        public string EmailAddress { get; set; }  
        public string Address { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string City { get; set; }
        public string HashedPassword { get; set; }
        public bool Status { get; set; }
        public string Message { get; set; }
        public int AuthenticationProvider { get; set; }
        public string AuthenticationToken { get; set; }
        public string ProviderId { get; set; }
        public long RoleId { get; set; }
        public string Position { get; set; }
        public bool CanChat { get; set; }
        public string LoyaltyLevel { get; set; }
        public long LoyaltyPoints { get; set; }

        public BIAuthUser()
        {
            // Status is set to false explicitly, which is also the bool default, so a new instance
            // reports false until a caller sets it alongside Message.
            Status = false;
        }
    }
}
