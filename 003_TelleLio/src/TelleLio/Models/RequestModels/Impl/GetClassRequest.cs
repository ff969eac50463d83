/*
 * Identifies one class by schedule and class ids, with an optional employee, location, quantity,
 * date and start time; signing passes the key and the GetDictionary result to
 * GenerateSigningString, and Validate defers to the base.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetClassRequest : CoreRequestModel
    {

        public GetClassRequest() : base()
        {
        }
        public long ClassScheduleMasterId { get; set; }

        public long ClassId { get; set; }

        public long? EmployeeId { get; set; }

        public long? LocationId { get; set; }

        public int? RequestedQty { get; set; }


        /// <summary>
        /// Read and written through DateTimeJsonConverter instead of Newtonsoft's default date
        /// handling; null when not set.
        /// </summary>
        [JsonConverter(typeof(DateTimeJsonConverter))]
        public DateTime? ClassDate { get; set; }

        public TimeSpan? StartTime { get; set; }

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
