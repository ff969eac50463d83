/*
 * Carries optional device, merchant, phone and country strings for a password reset, signed like
 * the other request models; Validate also requires a UserName.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class ForgotPwdRequest : SpecRequestModel
    {

        public ForgotPwdRequest() : base()
        {
        }
        
        public string? DeviceId { get; set; }
        public string? MerchantId { get; set; }
        public string? PhoneNumber { get; set; }

        public string? CountryCode { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<String, String> tAttributes = GetDictionary();
            GenerateSigningString(pApiKey, tAttributes);
        }

        public bool Validate()
        {
            bool tFlag = base.Validate();
            // The UserName check runs only after the base rules pass; a null, empty or
            // whitespace-only UserName then records one error and makes the result false.
            if(tFlag)
            {
                if(string.IsNullOrWhiteSpace(UserName))
                {
                    tFlag = false;
                    AddValidationError("User Name is required.");
                }
            }
            return tFlag;
        }
    }
}
