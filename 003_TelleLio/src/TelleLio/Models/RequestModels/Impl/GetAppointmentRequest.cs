/*
 * Carries an AppointmentId and a GetService flag for fetching one appointment; signing passes the
 * key and the GetDictionary result to GenerateSigningString, and Validate adds no rules beyond the
 * base.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetAppointmentRequest : CoreRequestModel
    {

        public GetAppointmentRequest() : base()
        {
        }

        public long AppointmentId { get; set; }
        public bool GetService { get; set; }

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
