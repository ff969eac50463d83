/*
 * Response model for a block-slot template: it names the template, location and employee, holds
 * the template's items, and provides a typed FromCoreReturn factory that builds it from a
 * CoreReturn.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIBlockSlotTemplateReturn : GenericSvcReturn<BIAppointmentChatReturn>
	{
		public BIBlockSlotTemplateReturn()
		{
			Items = new List<BIBlockSlotTemplateItem>();
		}

		public Int64 TemplateId { get; set; }

		public Int64 LocationId { get; set; }

		public Int64 EmployeeId { get; set; }

		public List<BIBlockSlotTemplateItem> Items { get; set; }

		new public static BIBlockSlotTemplateReturn FromCoreReturn(CoreReturn pRet, String pLang)
		{
			return (BIBlockSlotTemplateReturn)GenericSvcReturn<BIBlockSlotTemplateReturn>.FromCoreReturn<BIBlockSlotTemplateReturn>(pRet, pLang);
		}
	}

}
