/*
 * Request to delete a customer form entry identified by TrackingId, with a free-text Reason. The
 * signature covers only AppId, Nonce and UserName, and validation is the inherited user name and
 * password checks.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DeleteCustomerFormRequest : CoreRequestModel
    {
        public DeleteCustomerFormRequest()
        {
        }

        public long TrackingId { get; set; }

        public string Reason { get; set; }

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
