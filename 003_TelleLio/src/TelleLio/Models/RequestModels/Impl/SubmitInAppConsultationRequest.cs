/*
 * Carries ids, a mobile flag, an address, optional photos and messages and a status for an in-app
 * consultation submission, signed and validated through the base members.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class SubmitInAppConsultationRequest : CoreRequestModel
    {

        /// <summary>
        /// Address starts as a new BIAddress rather than null, so its members can be set right
        /// after construction.
        /// </summary>
        public SubmitInAppConsultationRequest() : base()
        {
            Address = new BIAddress();
        }

        public long ConsultId { get; set; }
        public long ServiceId { get; set; }
        public long? AlternateServiceId { get; set; }
        public long LocationId { get; set; }

        public bool IsMobile { get; set; }

        public BIAddress Address { get; set; }

        /// <summary>
        /// Photos and Messages stay null unless assigned.
        /// </summary>
        public List<BIServiceConsultationPhoto>? Photos { get; set; }

        public List<BIChat>? Messages { get; set; }


        public long StatusId { get; set; }

        public long SelectedEmployeeId { get; set; }

        public long CustomerId { get; set; }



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
