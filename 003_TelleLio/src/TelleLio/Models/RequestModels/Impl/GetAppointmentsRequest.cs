/*
 * A request model for a window of StartDate plus NumberOfDays with three optional ids and a
 * LastCycle time, signed from the base class's dictionary with the API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Lists appointments from StartDate for NumberOfDays, optionally for one customer, employee or location.
    /// </summary>
    public class GetAppointmentsRequest : CoreRequestModel
    {
        public GetAppointmentsRequest() : base()
        {
        }

        public DateTime StartDate { get; set; }
        public long NumberOfDays { get; set; }
        /// <summary>
        /// Nullable like the two ids below it, so each may stay unset; the non-nullable fields
        /// default to DateTime.MinValue or 0 instead.
        /// </summary>
        public long? CustomerId { get; set; }
        public long? EmployeeId { get; set; }
        public long? LocationId { get; set; }
        public DateTime LastCycle { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
