using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	/// <summary>
	/// Per-company counts of unread chats and open appointments. BIGenericCountReturn wraps a list
	/// of them as a service result, starting empty.
	/// </summary>
	public class BIGenericCount : BaseModel
	{
		public long CompanyId { get; set; }
		public long UnreadChatCount { get; set; }
		public long OpenAppointmentCount { get; set; }

		public BIGenericCount() { }
	}

	public class BIGenericCountReturn : GenericSvcReturn<BIGenericCountReturn>
	{
		public List<BIGenericCount> GenericCounts { get; set; }

		public BIGenericCountReturn()
			: base()
		{
			GenericCounts = new List<BIGenericCount>();
		}

		/// <summary>
		/// Returns the concrete count result through the generic base factory.
		/// </summary>
		public new static BIGenericCountReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIGenericCountReturn>.FromCoreReturn<BIGenericCountReturn>(pRet, pLang);
		}
	}
}
