/*
 * Request that logs device activity for a terminal, merchant and cart, with details text and an
 * error flag; validation is only the inherited checks.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class DeviceActivityLogRequest : CoreRequestModel
    {
        public DeviceActivityLogRequest()
        {
        }

        public string TerminalId { get; set; }
        public string MerchantId { get; set; }
        public long CartId { get; set; }
        public string Details { get; set; }
        public bool IsError { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            // TerminalId, MerchantId, CartId, Details and IsError are not part of the signed
            // entries.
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
