/*
 * Carries a ServiceId, optional customer, date and location values and a GetUnassignedStaff flag;
 * signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetServiceRequest : CoreRequestModel
    {

        public GetServiceRequest() : base()
        {
        }
        public long ServiceId { get; set; }
        public long? CustomerId { get; set; }
        /// <summary>
        /// Carries no JsonConverter attribute, unlike the converted dates in several other
        /// requests.
        /// </summary>
        public DateTime? MultiBookDate { get; set; }
        public long? LocationId { get; set; }
        public bool GetUnassignedStaff { get; set; }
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
