/*
 * Describes a Stripe plan with amount, currency, billing interval, trial details and a list of
 * key/value metadata, which the constructor creates empty. HasTrial is derived only from
 * TrialPeriod.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIStripePlan : BaseModel
    {
        public BIStripePlan()
        {
            MetaData = new List<StripeMetadata>();
        }

        public List<StripeMetadata> MetaData { get; set; }
        public string Id { get; set; }
        public Boolean Active { get; set; }
        public decimal Amount { get; set; }
        public String BillingScheme { get; set; }
        public DateTime Created { get; set; }
        public string Currency { get; set; }
        public String Interval { get; set; }
        public Int64 IntervalCount { get; set; }
        public Boolean IsLive { get; set; }
        public String Nickname { get; set; }
        public Int64? TrialPeriod { get; set; }
        public String Message { get; set; }
        public DateTime? TrialStart { get; set; }
        public DateTime? TrialEnd { get; set; }

        /// <summary>
        /// True whenever TrialPeriod has a value, even 0; TrialStart and TrialEnd are not
        /// consulted.
        /// </summary>
        public Boolean HasTrial
        {
            get
            {
                return TrialPeriod.HasValue;
            }
            
        }
    }

    /// <summary>
    /// One metadata entry as a plain key and value pair.
    /// </summary>
    public class StripeMetadata
    {
        public StripeMetadata()
        {
        }

        public String Key { get; set; }
        public String Value { get; set; }
    }
}
