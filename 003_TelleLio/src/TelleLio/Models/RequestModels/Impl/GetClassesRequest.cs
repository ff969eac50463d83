/*
 * Carries optional class and location ids, a ShowPrivate flag, a start date, a day count and a
 * quantity; signing and validation defer to GetDictionary, GenerateSigningString and the base
 * Validate.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetClassesRequest : CoreRequestModel
    {

        public GetClassesRequest() : base()
        {
        }
        public long? ClassId { get; set; }

        public long? LocationId { get; set; }

        public bool ShowPrivate { get; set; }

        /// <summary>
        /// Converted by DateTimeJsonConverter rather than Newtonsoft's default date handling; null
        /// when unset.
        /// </summary>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime? StartDate { get; set; }

        public long? NumberOfDays { get; set; }
        public int? RequestedQty { get; set; }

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
