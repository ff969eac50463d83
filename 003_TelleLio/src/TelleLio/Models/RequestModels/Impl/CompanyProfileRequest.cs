/*
 * Carries a nullable LastChange time, an IncludeLocations flag and an EmployeeId for a company
 * profile call, signed via GetDictionary and GenerateSigningString; Validate keeps only the base
 * rules.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class CompanyProfileRequest : CoreRequestModel
    {

        public CompanyProfileRequest() : base()
        {
        }
        
        /// <summary>
        /// Null unless set, unlike EmployeeId, which is 0 when unset.
        /// </summary>
        public DateTime? LastChange { get; set; }
        public bool IncludeLocations { get; set; }
        public long EmployeeId { get; set; }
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
