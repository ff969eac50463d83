/*
 * Search response holding rows that pair a company, location, employee and service with
 * availability, price, a hide-price flag and display names. Two FromCoreReturn factories hide the
 * base ones. One is typed to BISearchReturn, and the other is generic over any ISvcReturn that has
 * a parameterless constructor.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BISearchReturn : GenericSvcReturn<BISearchReturn>
	{
		public List<SearchRowObject> SearchResults { get; set; }

		public new static BISearchReturn FromCoreReturn(CoreReturn pRet, String pLang)
		{
			return (BISearchReturn)GenericSvcReturn<BISearchReturn>.FromCoreReturn<BISearchReturn>(pRet, pLang);
		}

		/// <summary>
		/// Delegates to GenericSvcReturn&lt;T&gt; for the requested T and casts the result back to
		/// T.
		/// </summary>
		public new static T FromCoreReturn<T>(CoreReturn pRet, String pLang)
			where T : ISvcReturn, new()
		{
			return (T)GenericSvcReturn<T>.FromCoreReturn<T>(pRet, pLang);
		}

		public BISearchReturn()
		{
			SearchResults = new List<SearchRowObject>();
		}
	}

	public class SearchRowObject
	{
		public SearchRowObject()
		{
			// Availability starts empty, so a row with no open slots still has a list.
			Availability = new List<BIAvailability>();
		}

		public Int64 CompanyId { get; set; }

		public Int64 LocationId { get; set; }

		public Int64 EmployeeId { get; set; }

		public Int64 ServiceId { get; set; }

		public List<BIAvailability> Availability { get; set; }

		public String LocationName { get; set; }

		public String ServiceName { get; set; }

		public Decimal ServicePrice { get; set; }

		public Boolean HidePrice { get; set; }

		public String EmployeeName { get; set; }
	}
}
