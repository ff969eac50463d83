/*
 * Request that updates a cart's product pickup, recording who picked it up or a cancel reason.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class UpdateProductPickupRequest : CoreRequestModel
    {
        public UpdateProductPickupRequest()
        {
        }

        public long CartId { get; set; }
        /// <summary>
        /// Name of person picking up product
        /// </summary>
        public string PickedupBy { get; set; }
        public string CancelReason { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            // CartId, PickedupBy and CancelReason are not signed; the signature covers only AppId,
            // Nonce and UserName.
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
