/*
 * Carries package, availability, purchase, location and discount ids, an optional CustomerId,
 * service-detail and form flags and a SessionGuid string for one package lookup; signing and
 * validation defer to GetDictionary, GenerateSigningString and the base Validate.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class GetPackageRequest : CoreRequestModel
    {

        public GetPackageRequest() : base()
        {
        }
        public long PackageId { get; set; }
        public long PackageAvailabilityId { get; set; }
        public long PackagePurchaseId { get; set; }

        public bool GetServiceDetails { get; set; }

        /// <summary>
        /// Only CustomerId is nullable here; the other ids are 0 when unset.
        /// </summary>
        public long? CustomerId { get; set; }

        public long LocationId { get; set; }

        public long DiscountId { get; set; }

        public bool AttachForms { get; set; }
        public string SessionGuid { get; set; }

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
