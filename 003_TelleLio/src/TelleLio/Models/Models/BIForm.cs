/*
 * A form definition: id and type, name and content, state and permission flags, and the submitted
 * FormData entries. FormData starts empty, so an unfilled form has a list with no items.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIForm : BaseModel
	{
		public long FormId { get; set; }
		public long FormTypeId { get; set; }
		public string FormType { get; set; }
		public string FormName { get; set; }
		public string FormContent { get; set; }
		public bool Active { get; set; }
		public bool Expires { get; set; }
		public bool Security { get; set; }
		public bool CanEditAfterSubmit { get; set; }
		public bool CanRead { get; set; }
		public bool CanWrite { get; set; }

		public List<BIFormData> FormData { get; set; }

		public BIForm() : base() 
		{
			FormData = new List<BIFormData>();
		}
	}
}
