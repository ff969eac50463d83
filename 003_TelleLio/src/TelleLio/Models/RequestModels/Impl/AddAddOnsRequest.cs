/*
 * A request that carries an appointment id and the add-ons to apply to it. It is signed through
 * CoreRequestModel's helpers.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Adds, removes or changes add-ons on an appointment.
    /// </summary>
    public class AddAddOnsRequest : CoreRequestModel
    {
        public AddAddOnsRequest() : base()
        {
            // AddOns starts as an empty list, so callers can add to it without a null check.
            AddOns = new List<BIAddOn>();
        }

        public long AppointmentId { get; set; }
        public List<BIAddOn> AddOns { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // The values from CoreRequestModel.GetDictionary are signed with pApiKey as they are.
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
