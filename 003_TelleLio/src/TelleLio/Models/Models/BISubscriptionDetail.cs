/*
 * Snapshot of one subscription: package name and integration id, status text, current cycle
 * bounds, renewal date, billing frequency as text and as an int, last and next payment dates and
 * amounts, gateway type, a no-charge flag and cancellation dates.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BISubscriptionDetail
    {
        public String PackageName { get; set; }

		public String SubscriptionIntegrationId { get; set; }

		public String Status { get; set; }

        public DateTime CurrentCycleStart { get; set; }

        public DateTime? CurrentCycleEnd { get; set; }

        public DateTime? RenewalDate { get; set; }

        public String Frequency { get; set; }

        public int FrequencyInt { get; set; }

        public DateTime? LastPaymentDate { get; set; }

        public decimal LastPayment { get; set; }

        public Boolean IsLastAttemptFailure { get; set; }

        public DateTime? NextPaymentDate { get; set; }

        public decimal NextPayment { get; set; }

        public String PaymentGatewayType { get; set; }

		public Boolean NoCharge { get; set; }

		public DateTime? CancellationDate { get; set; }

		public DateTime? ScheduledCancelDate { get; set; }
	}
}
