using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Links another account (hashed LinkPassword) at LinkCompanyId to the signed-in one.
    /// </summary>
    public class LinkAccountRequest : CoreRequestModel
    {
        public LinkAccountRequest() : base()
        {
        }

        public string LinkUserName { get; set; }
        public string LinkPassword { get; set; }
        public long LinkCompanyId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
