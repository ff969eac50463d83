/*
 * Represents a bookable service, or a class converted into the same shape, as a sqlite-net row
 * keyed by ServiceId. SQLiteNetExtensions attributes tie it to a category by ServiceCategoryId and
 * to locations through the ServiceLocations join table, while discounts and UI flags are kept only
 * in memory. Four computed properties read the two consultation option strings to tell whether a
 * consultation is required or offered. Equality and hashing rest on ServiceId.
 */
using System; 
using System.Collections.Generic; 
using System.Linq; 
using TelleLio.Models.Enums; 
using TelleLio.Models.Models; 
using SharedCore.AuthServices; 
using SQLite; 
using SQLiteNetExtensions.Attributes;
 
namespace SharedCore.Domain
{
	public class APPService
	{
		/// <summary>
		/// Indexed as well as primary key. The BIClass constructor also writes ClassId here, so a
		/// class and a service with the same id share one key and compare equal.
		/// </summary>
		[Indexed]
		[PrimaryKey]
		public long ServiceId { get; set; }
		public long CompanyId { get; set; }
        public string Name { get; set; }
		public decimal Price { get; set; }
		public string Currency { get; set; }
		public string ShortDescription { get; set; }
		public string Description { get; set; }
		public byte[] PhotoData { get; set; }
		public string InAppConsultationOption { get; set; }
		public string InStoreConsultationOption { get; set; }
		public long InStoreConsultationId { get; set; }
		public string InStoreConsultationMessage { get; set; }
		public long LengthMins { get; set; }
		public string ColorHex { get; set; }
		public long LoyaltyPoints { get; set; }
		public bool IsFullPaymentRequired { get; set; }
		public bool isDepositRequired { get; set; }
		public bool IsConfirmationRequried { get; set; }
		public bool MobileOnly { get; set; }
		public int Sequence { get; set; }
		public bool ExternalBookableOnly { get; set; }
		public bool HidePrice { get; set; }
		public bool HasSpecialPrice { get; set; }

		[ForeignKey(typeof(APPServiceCategory))]
		public long ServiceCategoryId { get; set; }
		/// <summary>
		/// Filled through the ServiceLocations join table by SQLiteNetExtensions relationship
		/// operations; the plain sqlite-net row mapping does not load it.
		/// </summary>
		[ManyToMany(typeof(ServiceLocations))]
		public List<APPCompanyLocation> Locations { get; set; }
		[Ignore]
		public bool IsFavorite { get; set; }
		[Ignore]
		public bool IsDescriptionExpanded { get; set; }
		[Ignore]
		public List<BIServiceDiscount> Discounts { get; set; }
		/// <summary>
		/// True when either the in-app or the in-store option equals RequiredConsultation; one
		/// required channel is enough.
		/// </summary>
		public bool IsConsultationRequired
		{
			get
			{
				bool tIsConsultationRequired = false;
				if (this.InAppConsultationOption == ConsultationOptions.RequiredConsultation || this.InStoreConsultationOption == ConsultationOptions.RequiredConsultation)
				{
					tIsConsultationRequired = true;
				}
				return tIsConsultationRequired;
			}
		}
		/// <summary>
		/// False only when both options equal NoConsultation; any other value on either side makes
		/// a consultation available.
		/// </summary>
		public bool IsConsultationOptionAvailable
		{
			get
			{
				bool result = false;
				if (this.InAppConsultationOption != ConsultationOptions.NoConsultation || this.InStoreConsultationOption != ConsultationOptions.NoConsultation)
				{
					result = true;
				}
				return result;
			}
		}
		public bool IsInStoreConsultationAvailable
		{
			get
			{
				bool result = false;
				if (this.InStoreConsultationOption != ConsultationOptions.NoConsultation)
				{
					result = true;
				}
				return result;
			}
		}
		public bool IsInAppConsultationAvailable
		{
			get
			{
				bool result = false;
				if (this.InAppConsultationOption != ConsultationOptions.NoConsultation)
				{
					result = true;
				}
				return result;
			}
		}

		/// <summary>
		/// Starts with a name, a price of 200, empty descriptions, both consultation options set to
		/// "N" and an empty Locations list that callers can add to without a null check. When
		/// sqlite-net reads a row, the column values overwrite these.
		/// </summary>
		public APPService()
		{
			this.Name = "Service A";
			this.Price = 200.00M;
			this.ShortDescription = "";
			this.Description = "";
			this.InAppConsultationOption = "N";
			this.InStoreConsultationOption = "N";
			this.Locations = new List<APPCompanyLocation>();
		}

		public APPService(BIService pRet)
		{
			this.ServiceId = pRet.ServiceId;
			this.CompanyId = pRet.CompanyId;
			this.Name = pRet.ServiceName;
			this.Price = pRet.Price;
			this.ShortDescription = pRet.ShortDesc;
			this.Description = pRet.LongDesc;
			// Only the first photo is decoded from base64, and an empty Photos list leaves
			// PhotoData null.
			this.PhotoData = pRet.Photos.Count > 0 ? Convert.FromBase64String(pRet.Photos.FirstOrDefault().Photo) : null;
			this.InAppConsultationOption = pRet.InAppConsultationOption.Option;
			this.InStoreConsultationOption = pRet.InStoreConsultationOption;
			this.InStoreConsultationId = pRet.InStoreConsultationId;
			this.InStoreConsultationMessage = pRet.InStoreConsultationMessage;
			this.ServiceCategoryId = pRet.ServiceCategoryId;
			this.LengthMins = pRet.LengthMins;
			this.IsFullPaymentRequired = pRet.IsFullPaymentRequired;
			this.isDepositRequired = pRet.IsDepositRequired;
			this.LoyaltyPoints = pRet.LoyaltyPointsRewarded;
			this.Discounts = pRet.DiscountCodes;
			this.MobileOnly = pRet.MobileOnly;
			this.Sequence = pRet.Sequence;
			this.IsConfirmationRequried = pRet.IsConfirmationRequried;
			this.ExternalBookableOnly = pRet.ExternalBookableOnly;
			this.HidePrice = pRet.HidePrice;
			// HasSpecialPrice becomes true only when the variable price block and its list exist
			// and hold at least one entry; otherwise it stays false.
			if (pRet.VariablePrice != null && pRet.VariablePrice.VariablePrices != null && pRet.VariablePrice.VariablePrices.Count > 0)
			{
				this.HasSpecialPrice = true;
			}
		}

		/// <summary>
		/// Maps a class onto the service shape: ClassId becomes ServiceId and LengthMin becomes
		/// LengthMins. Photo, category, loyalty points, sequence and locations keep their defaults,
		/// so Locations is null here, unlike with the parameterless constructor.
		/// </summary>
		public APPService(BIClass pRet)
		{
			this.ServiceId = pRet.ClassId;
			this.CompanyId = pRet.CompanyId;
			this.Name = pRet.ClassName;
			this.Price = pRet.Price;
			this.ShortDescription = pRet.ShortDesc;
			this.Description = pRet.LongDesc;
			this.InAppConsultationOption = pRet.InAppConsultationOption.Option;
			this.InStoreConsultationOption = pRet.InStoreConsultationOption;
			this.InStoreConsultationId = pRet.InStoreConsultationId;
			this.LengthMins = pRet.LengthMin;
			this.IsFullPaymentRequired = pRet.IsFullPaymentRequired;
			this.isDepositRequired = pRet.IsDepositRequired;
			this.Discounts = pRet.DiscountCodes;
			this.HidePrice = pRet.HidePrice;
			if (pRet.VariablePrice != null && pRet.VariablePrice.VariablePrices != null && pRet.VariablePrice.VariablePrices.Count > 0)
			{
				this.HasSpecialPrice = true;
			}
		}

		public override int GetHashCode()
		{
			return this.ServiceId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var tService = obj as APPService;
			return tService != null && Equals(this.ServiceId, tService.ServiceId);
		}
	}
}
