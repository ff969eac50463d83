/*
 * A request model with no fields of its own, signed from the base class's dictionary with the
 * given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Lists the push messages sent before.
    /// </summary>
    public class GetHistoricalPushesRequest : CoreRequestModel
    {
        public GetHistoricalPushesRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
