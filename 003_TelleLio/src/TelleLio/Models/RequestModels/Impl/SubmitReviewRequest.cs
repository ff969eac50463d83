/*
 * Carries an AppointmentId, a decimal Rating and optional Comments for a review; signing passes
 * the key and the GetDictionary result to GenerateSigningString, and Validate returns the base
 * result.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class SubmitReviewRequest : CoreRequestModel
    {

        public SubmitReviewRequest() : base()
        {
        }
        public long AppointmentId { get; set; }
        public decimal Rating { get; set; }
        public string? Comments { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<String, String> tAttributes = GetDictionary();
            GenerateSigningString(pApiKey, tAttributes);
        }

        public bool Validate()
        {
            return base.Validate();
        }

    }

}
