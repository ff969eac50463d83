/*
 * Wraps a service result holding a list of posts, created empty by the constructor.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

	public class BIPostReturn : GenericSvcReturn<BIPostReturn>
	{
		public BIPostReturn()
		{
			Posts = new List<BIPost>();
		}

		public List<BIPost> Posts { get; set; }

		public static new BIPostReturn FromCoreReturn(CoreReturn pRet, String pLang)
		{
			return FromCoreReturn<BIPostReturn>(pRet, pLang);
		}
	}
}
