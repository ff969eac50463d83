/*
 * Request for the forms a customer must fill in at signup. It selects by customer or a list of
 * customer ids, with session and form guids, and can include staff forms.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
	public class GetFormsForSignupRequest : CoreRequestModel
	{
		public long CustomerId { get; set; }
		public string SessionGuid { get; set; }
		public string FormGuid { get; set; }

		public List<long> CustomerIds { get; set; }

		public bool IncludeStaffForms { get; set; }

        public GetFormsForSignupRequest() : base()
        {
            // CustomerIds starts as an empty list, so it is not null unless a caller assigns null.
            this.CustomerIds = new List<long>();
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
