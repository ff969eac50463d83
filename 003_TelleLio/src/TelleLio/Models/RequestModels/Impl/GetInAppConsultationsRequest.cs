/*
 * Carries customer and employee ids plus nullable Page and Records values for listing in-app
 * consultations; signing and validation defer to GetDictionary, GenerateSigningString and the base
 * Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetInAppConsultationsRequest : CoreRequestModel
    {

        public GetInAppConsultationsRequest() : base()
        {
        }
        public long CustomerId { get; set; }

        public long EmployeeId { get; set; }

        /// <summary>
        /// The paging values stay null unless set, while the ids above default to 0.
        /// </summary>
        public int? Page { get; set; }
        public int? Records { get; set; }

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
