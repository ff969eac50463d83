/*
 * A request model with no fields of its own, signed from the base class's dictionary with the
 * given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Sends a push message for the company.
    /// </summary>
    public class SubmitPushRequest : CoreRequestModel
    {
        public SubmitPushRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
