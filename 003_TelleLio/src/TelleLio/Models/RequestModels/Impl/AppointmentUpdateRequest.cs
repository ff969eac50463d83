/*
 * Carries the values for changing one appointment: amount overrides, a payment choice and card,
 * late and no-show flags, a titled note, a push switch and an interface code. BuildSigningString
 * hands the key and the GetDictionary result to GenerateSigningString, and Validate returns the
 * base result with no rules of its own.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TelleLio.Models.RequestModels.Impl
{
    public class AppointmentUpdateRequest : CoreRequestModel
    {
        public AppointmentUpdateRequest() : base()
        {
        }
        public long AppointmentId { get; set; }
        /// <summary>
        /// These four amounts are nullable decimals, so an unset amount stays null and is distinct
        /// from an explicit 0.
        /// </summary>
        public decimal? ManualDiscount { get; set; }
        public decimal? ManualDeposit { get; set; }
        public decimal? ExternalPaymenetAmt { get; set; }
        public decimal? ExternalPaymentGratuity { get; set; }
        public long PaymentMethod { get; set; }
        public bool PayUsingCardOnFile { get; set; }
        public string PayUsingCard { get; set; }
        public bool IsLate { get; set; }
        public bool IsNoShow { get; set; }
        public string AppointmentNote { get; set; }
        public string NoteTitle { get; set; }
        public bool DisablePush { get; set; }
        public string InterfaceCode { get; set; }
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
