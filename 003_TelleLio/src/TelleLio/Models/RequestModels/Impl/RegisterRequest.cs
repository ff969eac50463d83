/*
 * A request model holding a new account's personal, contact and address details plus a list of
 * form URLs, signed from the base class's dictionary with the given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Registers a new account; NewCompanyId names the company to register an existing account with.
    /// </summary>
    public class RegisterRequest : CoreRequestModel
    {
        public RegisterRequest() : base()
        {
            // FormUrls starts as an empty list, so callers can append to it without a null check.
            FormUrls = new List<string>();
        }

        public long AccountType { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        /// <summary>
        /// Nullable, so a birth date can be left out; every string field defaults to null and
        /// OptInSMS to false.
        /// </summary>
        public DateTime? BirthDate { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public string TimeZone { get; set; }
        public string ReferralCode { get; set; }
        public string Token { get; set; }
        public bool OptInSMS { get; set; }
        public List<string> FormUrls { get; set; }
        /// <summary>
        /// Defaults to 0 when the caller does not set it.
        /// </summary>
        public long NewCompanyId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
