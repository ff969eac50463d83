/*
 * Carries nullable Type and Id values and a StartIndex for a file download; signing passes the key
 * and the GetDictionary result to GenerateSigningString, and Validate defers to the base.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DownloadFileRequest : CoreRequestModel
    {

        public long? Type { get; set; }
        public long? Id { get; set; }
        /// <summary>
        /// Plain int, so 0 unless set.
        /// </summary>
        public int StartIndex { get; set; }
        
        public DownloadFileRequest() : base()
        {
        }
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
