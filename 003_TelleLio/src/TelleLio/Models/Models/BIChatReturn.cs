/*
 * Service result that carries a list of chat messages. The list starts empty, and FromCoreReturn
 * returns this concrete type.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIChatReturn : GenericSvcReturn<BIChatReturn>
	{
		public List<BIChat> Chats { get; set; }

		public BIChatReturn()
			: base()
		{
			Chats = new List<BIChat>();
		}

		public new static BIChatReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIChatReturn>.FromCoreReturn<BIChatReturn>(pRet, pLang);
		}
	}
}
