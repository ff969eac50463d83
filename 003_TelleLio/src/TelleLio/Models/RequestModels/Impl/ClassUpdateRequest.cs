using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Completes or cancels a class as an admin.
    /// </summary>
    public class ClassUpdateRequest : CoreRequestModel
    {
        public ClassUpdateRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
