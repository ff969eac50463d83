/*
 * A request model carrying one push id, signed from the base class's dictionary with the given API
 * key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Deletes one push message.
    /// </summary>
    public class DeletePushRequest : CoreRequestModel
    {
        public DeletePushRequest() : base()
        {
        }

        public long PushId { get; set; }

        /// <summary>
        /// PushId is not added here; the signed values are exactly what the base GetDictionary
        /// returns.
        /// </summary>
        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
