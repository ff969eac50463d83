/*
 * A request model for one customer's names, contact, address, gender, accessibility flag, photo,
 * allergies and preferences, signed from the base class's dictionary with the given API key.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Updates a customer's profile: names, contact, address, allergies and preferences; Photo is sent only when changed.
    /// </summary>
    public class UpdateProfileRequest : CoreRequestModel
    {
        public UpdateProfileRequest() : base()
        {
            // Both lists start empty, so callers can add allergies and preferences without null
            // checks.
            Allergies = new List<BIAllergy>();
            Preferences = new List<BIUserPreference>();
        }

        public long CustomerId { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        public string Email { get; set; }
        /// <summary>
        /// Nullable, so the birth date can be omitted; the string fields default to null and
        /// Accessibility to false.
        /// </summary>
        public DateTime? BirthDate { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string Address3 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Country { get; set; }
        public string Zip { get; set; }
        public string Gender { get; set; }
        public string GenderText { get; set; }
        public bool Accessibility { get; set; }
        public string Photo { get; set; }
        public List<BIAllergy> Allergies { get; set; }
        public List<BIUserPreference> Preferences { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
