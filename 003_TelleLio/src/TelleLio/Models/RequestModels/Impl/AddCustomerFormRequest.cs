/*
 * Request to attach forms to a customer, optionally for an appointment, with email and SMS
 * notification flags. It signs only the base entries and validates only the inherited fields.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class AddCustomerFormRequest : CoreRequestModel
    {
        public long CustomerId { get; set; }
        public long AppointmentId { get; set; }
        public List<long> FormIds { get; set; }

        public bool NotifyByEmail { get; set; }
        public bool NotifyBySMS { get; set; }

		public AddCustomerFormRequest() : base()
        {
			// FormIds starts empty rather than null, so callers can add ids directly.
			this.FormIds = new List<long>();
        }

        public override void BuildSigningString(string pApiKey)
        {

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
