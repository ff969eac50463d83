/*
 * Holds class, schedule, customer, employee, location, date and waiting-list identifiers for a
 * class waiting-list call and signs them through GetDictionary and GenerateSigningString; Validate
 * applies only the base rules.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class ClassWaitingListRequest : CoreRequestModel
    {

        public ClassWaitingListRequest() : base()
        {
        }
        /// <summary>
        /// Every id here is a plain long, so an id left unset is 0 rather than null.
        /// </summary>
        public long ClassScheduleMasterId { get; set; }
        public long ClassId { get; set; }
        public long CustomerId { get; set; }
        public long EmployeeId { get; set; }

        public long LocationId { get; set; }
        public DateTime ClassDateTime { get; set; }
        public long WaitListId { get; set; }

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
