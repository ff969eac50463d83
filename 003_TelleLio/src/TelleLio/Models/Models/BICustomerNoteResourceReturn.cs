/*
 * Response carrying the attachments of a customer note, starting with an empty list.
 * FromCoreReturn builds it through the generic factory for this type and casts the result.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BICustomerNoteResourceReturn : GenericSvcReturn<BICustomerNoteReturn>
    {
        public BICustomerNoteResourceReturn()
        {
            Resources = new List<BICustomerNoteResource>();
        }

		public List<BICustomerNoteResource> Resources { get; set; }

		new public static BICustomerNoteResourceReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BICustomerNoteResourceReturn)GenericSvcReturn<BICustomerNoteResourceReturn>.FromCoreReturn<BICustomerNoteResourceReturn>(pRet, pLang);
        }
    }
}
