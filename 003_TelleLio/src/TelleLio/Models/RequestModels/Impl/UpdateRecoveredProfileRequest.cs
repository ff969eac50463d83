/*
 * A request model naming a user by UserId with new login details and a numeric RecoveryToken,
 * signed from the base class's dictionary with the given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Sets new login details on a recovered account; NewPassword is hashed.
    /// </summary>
    public class UpdateRecoveredProfileRequest : CoreRequestModel
    {
        public UpdateRecoveredProfileRequest() : base()
        {
        }

        public long UserId { get; set; }
        public string NewPassword { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string Phone { get; set; }
        /// <summary>
        /// Held as a long, so the token must be numeric; it defaults to 0 when unset.
        /// </summary>
        public long RecoveryToken { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
