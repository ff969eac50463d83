/*
 * Carries an AppointmentId, a ConsultationId and a MessageGuid for a chat call; signing passes the
 * key and the GetDictionary result to GenerateSigningString, and Validate adds no rules.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetAppointmentChatRequest : CoreRequestModel
    {
        public GetAppointmentChatRequest() : base()
        {
        }

        public long AppointmentId { get; set; }
            public long ConsultationId { get; set; }
        /// <summary>
        /// Guid.Empty when not set.
        /// </summary>
        public Guid MessageGuid { get; set; }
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
