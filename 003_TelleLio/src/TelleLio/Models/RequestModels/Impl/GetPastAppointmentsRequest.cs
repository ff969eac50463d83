/*
 * Carries a count, a start index and optional location and employee ids for a past appointments
 * call; signing and validation defer to GetDictionary, GenerateSigningString and the base
 * Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetPastAppointmentsRequest : CoreRequestModel
    {

        public GetPastAppointmentsRequest() : base()
        {
        }
        /// <summary>
        /// Both paging values are plain ints, so each is 0 unless set.
        /// </summary>
        public int NumberOfAppointments { get; set; }

        public int StartIndex { get; set; }

        public long? LocationId { get; set; }
        public long? EmployeeId { get; set; }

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
