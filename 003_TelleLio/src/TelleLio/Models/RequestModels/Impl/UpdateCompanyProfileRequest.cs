/*
 * A request model with no fields of its own, signed from the base class's dictionary with the
 * given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Updates the signed-in company's profile.
    /// </summary>
    public class UpdateCompanyProfileRequest : CoreRequestModel
    {
        public UpdateCompanyProfileRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
