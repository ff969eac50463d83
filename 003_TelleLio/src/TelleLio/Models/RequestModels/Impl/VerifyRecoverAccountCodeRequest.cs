using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Checks the code sent to recover an account by Email or PhoneNumber.
    /// </summary>
    public class VerifyRecoverAccountCodeRequest : CoreRequestModel
    {
        public VerifyRecoverAccountCodeRequest() : base()
        {
        }

        public string RecoverAccountMethod { get; set; }
        public string Email { get; set; }
        public string Phone { get; set; }
        public string Token { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
