/*
 * Carries the details of a Stripe charge: id, amount, creation time, failure code and message,
 * paid flag and status.
 */
namespace TelleLio.Models.Models
{
using System;

    public class BIStripeCharge
    {
        public BIStripeCharge()
        {
        }

        public string Id { get; set; }
        public long Amount { get; set; }
        public DateTime Created { get; set; }
        public string FailureCode { get; set; }
        public string FailureMessage { get; set; }
        public Boolean Paid { get; set; }
        public string Status { get; set; }
    }
}
