/*
 * A request model with no fields of its own, signed from the base class's dictionary with the
 * given API key.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// One integration log entry, sent inside SaveIntegrationLogEntriesRequest.
    /// </summary>
    public class SaveIntegrationLogEntryRequest : CoreRequestModel
    {
        public SaveIntegrationLogEntryRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
