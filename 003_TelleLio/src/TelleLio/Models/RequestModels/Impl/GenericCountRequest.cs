/*
 * A request model holding a list of user ids, signed from the base class's dictionary with the
 * given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Asks for the counters of the given users.
    /// </summary>
    public class GenericCountRequest : CoreRequestModel
    {
        public GenericCountRequest() : base()
        {
            // Starts empty, so callers can add ids without a null check.
            UserIds = new List<long>();
        }

        public List<long> UserIds { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
