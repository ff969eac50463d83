/*
 * A tip-payment request: the appointment, the amount, the payment type with its token or card, and
 * a transaction id. It is signed through CoreRequestModel like the other request models.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    /// <summary>
    /// Pays a tip for an appointment by card (PaymentType 1) or PayPal (PaymentType 2).
    /// </summary>
    public class AppointmentGratuityRequest : CoreRequestModel
    {
        public AppointmentGratuityRequest() : base()
        {
        }

        public long AppointmentId { get; set; }
        /// <summary>
        /// The tip amount is a decimal, so it stays exact in currency.
        /// </summary>
        public decimal GratuityAmount { get; set; }
        public long PaymentType { get; set; }
        public string PaymentToken { get; set; }
        public string TransactionUid { get; set; }
        public string UseCard { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            // Nothing is added to the dictionary here; the values from GetDictionary are signed
            // with pApiKey as they are.
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
