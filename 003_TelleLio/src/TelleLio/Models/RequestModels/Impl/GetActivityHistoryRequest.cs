/*
 * Carries a start date, an optional CustomerId, an AppointmentId and nullable paging values;
 * signing and validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetActivityHistoryRequest : CoreRequestModel
    {

        public GetActivityHistoryRequest() : base()
        {
        }

        /// <summary>
        /// Converted with DateTimeJsonConverter instead of Newtonsoft's default date handling; when
        /// unset it is DateTime.MinValue.
        /// </summary>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime FromDate { get; set; }
        public long? CustomerId { get; set; }
        public long AppointmentId { get; set; }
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
