using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Lists packages; CustomerId and PackageType may be null.
    /// </summary>
    public class GetPackagesRequest : CoreRequestModel
    {

        public GetPackagesRequest() : base()
        {
        }
        public long? CustomerId { get; set; }
        public string? PackageType { get; set; }

        /// <summary>
        /// Signs the fields collected by GetDictionary.
        /// </summary>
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
