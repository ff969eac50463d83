/*
 * Maps a BIPackage from the models layer into a row that sqlite-net can store, keeping prices,
 * descriptions, flags and a decoded photo as columns. Members marked [Ignore] hold the richer
 * objects (discount, charges, locations, pricing, subscription) only in memory. They are set by
 * the BIPackage constructor but stay at their defaults when a row is read back through the
 * parameterless constructor. The constructor calls GetPricing after all price fields are copied,
 * and equality and hashing both rest on PackageId alone.
 */
using SQLite; 
using System; 
using System.Collections.Generic; 
using System.Linq; 
using TelleLio.Models.Models; 
 
namespace SharedCore.Domain
{
	public class APPPackage
	{
		[PrimaryKey]
		public long PackageId { get; set; }
		public long CompanyId { get; set; }
		public string Name { get; set; }
		public decimal Price { get; set; }
		public decimal SubTotal { get; set; }
		public decimal Tax { get; set; }
		public decimal Total { get; set; }
		public long TotalServicesIncluded { get; set; }
		public string ItemSummaryStr { get; set; }
		public string AvailableLocationsStr { get; set; }
		public string ShortDescription { get; set; }
		public string Description { get; set; }
		public string ExpiryDescription { get; set; }
		public byte[] Photo { get; set; }
		public bool SoldOut { get; set; }
		public bool ClientLimitReached { get; set; }
		public bool IsClassesPackage { get; set; }
		public bool IsServicesPackage { get; set; }
		public long Sequence { get; set; }
		public string TotalItemsLabel { get; set; }
		public string LimitationDescription { get; set; }
		public string LimitationSubDescription { get; set; }
		public string ItemsDescription { get; set; }
		public string ExpiryLongDescription { get; set; }
		public string PackageType { get; set; }
		public DateTime? PackageUsableStart { get; set; }
		public bool CanCustomerCancel { get; set; }
		public string PaymentFrequency { get; set; }
		public bool IsAutorenewed { get; set; }
		public bool IsOngoingPayment { get; set; }
		public long? PlanLength { get; set; }
		
		[Ignore]
		public long? CouponId { get; set; }
		[Ignore]
		public decimal DiscountAmount { get; set; }
		[Ignore]
		public BILoyaltyDiscount AppliedDiscount { get; set; }
		[Ignore]
		public List<BIServiceCharge> AdditionalCharges { get; set; }
		[Ignore]
		public APPPricingDetails PricingDetails { get; set; }
		[Ignore]
		public List<string> ItemSummary { get; set; }
		[Ignore]
		public List<BICompanyLocation> AvailableLocations { get; set; }
		[Ignore]
		public bool IsDescriptionExpanded { get; set; }
		[Ignore]
		public BISubscriptionDetail SubscriptionDetail { get; set; }

		public APPPackage() { }

		/// <summary>
		/// Copies the package field by field. The name and three description fields become an empty
		/// string when the source is null, while the later labels keep null.
		/// </summary>
		public APPPackage(BIPackage pItem)
		{
			this.CompanyId = pItem.CompanyId;
			this.PackageId = pItem.PackageId;
			this.Name = pItem.PackageName ?? "";
			this.ShortDescription = pItem.ShortDesc ?? "";
			this.Description = pItem.LongDesc ?? "";
			this.ExpiryDescription = pItem.ExpiryDescription ?? "";
			// Only the first photo is kept, decoded from base64 into bytes, and with no photos
			// Photo stays null. A malformed base64 string makes Convert.FromBase64String throw
			// FormatException.
			if (pItem.PackagePhotos != null && pItem.PackagePhotos.Count > 0)
			{
				var tPhoto = pItem.PackagePhotos.First();
				this.Photo = Convert.FromBase64String(tPhoto.Photo);
			}
			this.IsClassesPackage = pItem.IsClassesPackage;
			this.IsServicesPackage = pItem.IsServicesPackage;
			this.TotalServicesIncluded = pItem.TotalServicesIncluded;
			this.ItemSummary = pItem.ItemSummary;
			// Location names are joined for storage, so locations named North and South become
			// "North, South"; the list itself is kept only in memory.
			this.AvailableLocationsStr = string.Join(", ", pItem.AvailableLocations.Select(x => x.LocationName));
			this.AvailableLocations = pItem.AvailableLocations;
			this.SoldOut = pItem.SoldOut;
			this.ClientLimitReached = pItem.ClientLimitReached;
			this.Price = pItem.Price;
			this.SubTotal = pItem.SubTotal;
			this.Tax = pItem.Tax;
			this.Total = pItem.Total;
			this.AdditionalCharges = pItem.AdditionalCharges;
			this.Sequence = pItem.Sequence;
			// Without an applied discount, CouponId stays null and DiscountAmount stays 0, which
			// GetPricing then reports as no discount.
			if (pItem.AppliedDiscount != null)
			{
				this.AppliedDiscount = pItem.AppliedDiscount;
				this.CouponId = pItem.AppliedDiscount.DiscountId;
				this.DiscountAmount = pItem.AppliedDiscount.DiscountAmount;
			}
			// Must run after Price, SubTotal, Tax, Total, AdditionalCharges and DiscountAmount are
			// set, because GetPricing reads them at this moment; moved earlier, it would capture
			// zeros and nulls.
			this.PricingDetails = this.GetPricing();
			this.TotalItemsLabel = pItem.TotalItemsLabel;
			this.LimitationDescription = pItem.LimitationDescription;
			this.LimitationSubDescription = pItem.LimitationSubDescription;
			this.ItemsDescription = pItem.ItemsDescription;
			this.ExpiryLongDescription = pItem.ExpiryLongDescription;
			this.PackageType = pItem.PackageType;
			this.CanCustomerCancel = pItem.CanCustomerCancel;
			this.PaymentFrequency = pItem.PaymentFrequency;
			this.IsAutorenewed = pItem.IsAutorenewed;
			this.IsOngoingPayment = pItem.IsOngoingPayment;
			this.PlanLength = pItem.PlanLength;
			this.SubscriptionDetail = pItem.SubscriptionDetail;
		}

		/// <summary>
		/// Builds a fresh pricing summary from the current fields on each call, with a new empty
		/// coupon list, a zero deposit and the balance hidden. The AdditionalCharges list is shared
		/// by reference, not copied.
		/// </summary>
		public APPPricingDetails GetPricing()
		{
			APPPricingDetails tPricing = new APPPricingDetails();
				tPricing.Price = this.Price;
				tPricing.SubTotal = this.SubTotal;
				tPricing.TaxesApplied = this.Tax;
				tPricing.Total = this.Total;
				tPricing.AdditionalCharges = this.AdditionalCharges;
				tPricing.AvailableCoupons = new List<BIServiceDiscount>();
				tPricing.Deposit = 0;
				tPricing.Discount = this.DiscountAmount;
				tPricing.HideBalance = true;
			return tPricing;
		}

		public override int GetHashCode()
		{
			return this.PackageId.GetHashCode();
		}

		/// <summary>
		/// Two packages with PackageId 7 are equal whatever their other fields, matching
		/// GetHashCode, so sets and Contains treat them as one package.
		/// </summary>
		public override bool Equals(object obj)
		{
			var tPackage = obj as APPPackage;
			return tPackage != null && Equals(this.PackageId, tPackage.PackageId);
		}

	}
}
