/*
 * Service result that sorts add-ons into five lists: purchased, delinquent, available, and
 * available split into time and no-time groups. The constructor gives every list an empty
 * instance, so callers can add to or loop over any of them without a null check.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIAddOnReturn : GenericSvcReturn<BIAddOnReturn>
	{
		public List<BIAddOn> PurchasedAddOns { get; set; }
		public List<BIAddOn> DelinquentAddOns { get; set; }
		public List<BIAddOn> AvailableAddOns { get; set; }
		public List<BIAddOn> AvailableTimeAddOns { get; set; }
		public List<BIAddOn> AvailableNoTimeAddOns { get; set; }

		public BIAddOnReturn() : base()
		{
			PurchasedAddOns = new List<BIAddOn>();
			DelinquentAddOns = new List<BIAddOn>();
			AvailableAddOns = new List<BIAddOn>();
			AvailableTimeAddOns = new List<BIAddOn>();
			AvailableNoTimeAddOns = new List<BIAddOn>();
		}

		/// <summary>
		/// Declared with new so callers get a BIAddOnReturn back. The generic base factory is
		/// called with this concrete type.
		/// </summary>
		public new static BIAddOnReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIAddOnReturn>.FromCoreReturn<BIAddOnReturn>(pRet, pLang);
		}
	}
}
