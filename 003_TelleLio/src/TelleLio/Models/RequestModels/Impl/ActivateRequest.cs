/*
 * Activation request carrying a Token. It signs only the base entries (AppId, Nonce, UserName) and
 * adds no validation of its own.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class ActivateRequest : CoreRequestModel
    {
        public long Token { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            Dictionary<string, string> values = base.GetDictionary();

            GenerateSigningString(pApiKey, values);
        }

        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;


            return returnValue;
        }
    }
}
