/*
 * A request model with no fields of its own, whose one override signs the base class's dictionary
 * with the given API key.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Creates a customer under the signed-in account.
    /// </summary>
    public class CreateCustomerRequest : CoreRequestModel
    {
        public CreateCustomerRequest() : base()
        {
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
