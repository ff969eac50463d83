/*
 * Carries a nullable AppointmentId and ConsultId and a page number for a chat history call;
 * signing goes through GetDictionary and GenerateSigningString, and Validate only defers to the
 * base.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetChatHistoryRequest : CoreRequestModel
    {
        public GetChatHistoryRequest() : base()
        {
        }

        public long? AppointmentId { get; set; }
        public long? ConsultId { get; set; }
        /// <summary>
        /// Plain int, so 0 unless set, unlike the nullable ids above.
        /// </summary>
        public int Page { get; set; }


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
