/*
 * Describes a package offering or purchase: identity, pricing and deposit, redemption counters,
 * locations, included services, purchase state, hour limits and subscription details. Two computed
 * properties derive values: TotalRedemptions uses MaxRedemptions when it is positive and otherwise
 * falls back to TotalServicesIncluded, and HoursLeft subtracts HoursRedeemed from LimitHours only
 * when both are set. IsAvailableOn reads the weekday flags of PackageOptions for a day number from
 * 0 to 6, as listed in DAY_OPTIONS. The constructor creates PackageOptions and most lists, so
 * these reads do not meet null by default.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
        public class BIPackage : BaseModel
    {
        #region Properties

        public long PackageId { get; set; }
        public long PackageAvailabilityId { get; set; }
        public string PackageType { get; set; }
        public DateTime? PackageUsableStart { get; set; }
        public DateTime? ProjectedExpiryDate { get; set; }
        public long CompanyId { get; set; }
        public string PackageName { get; set; }
        public string CustomerName { get; set; }
        public string ShortDesc { get; set; }
        public string LongDesc { get; set; }
        public decimal Price { get; set; } = 0;
        public decimal SubTotal { get; set; }
        public decimal Total { get; set; }
        public string DepositType { get; set; }
        public decimal DepositValue { get; set; } = 0;
        public long TotalItemsRedeemed { get; set; } = 0;
        /// <summary>
        /// TotalServicesIncluded is the fallback value of TotalRedemptions when MaxRedemptions is
        /// unset or not positive.
        /// </summary>
        public long TotalServicesIncluded { get; set; } = 0;
        public List<string> ItemSummary { get; set; }
        public decimal Tax { get; set; } = 0;
        public List<BIPackagePhoto> PackagePhotos { get; set; }
        public string ExpiryDescription { get; set; }
        public List<BICompanyLocation> AvailableLocations { get; set; }
        public bool ClientLimitReached { get; set; }
        public bool SoldOut { get; set; }
        public string PackagePurchaseStatus { get; set; }
        public string CancellationDesc { get; set; }
        /// <summary>
        /// PurchaseExpirationDate and PurchaseDate are non-nullable and hold DateTime.MinValue
        /// until set, while PackageUsableStart and ProjectedExpiryDate are nullable.
        /// </summary>
        public DateTime PurchaseExpirationDate { get; set; }
        public bool IsPurchased { get; set; }
        public bool IsExpired { get; set; }
        public long PackagePurchaseId { get; set; }
        public string LocationName { get; set; }
        public long LocationId { get; set; } = 0;
        public long UserId { get; set; } = 0;

        /// <summary>
        /// Both this initializer and the constructor create a list; the initializer runs first, so
        /// the constructor's list is the one kept.
        /// </summary>
        public List<BIPackageService> Services { get; set; } = new List<BIPackageService>();//List of services included with quantity going to package.
        public long LastRedeemedServiceId { get; set; } = 0;
        public DateTime? LastRedeemedOn { get; set; } = null;

        /// <summary>
        /// IsAvailableOn reads this object, so if it is set to null, a day from 0 to 6 throws
        /// NullReferenceException, while other values still return false.
        /// </summary>
        public BIPackageOptions PackageOptions { get; set; }//Custom package restriction days
        public List<BIServiceCharge> AdditionalCharges { get; set; }

        /// <summary>
        /// Indicates if package is for classes
        /// </summary>
        public Boolean IsClassesPackage { get; set; }

        /// <summary>
        /// Indicates if package is for services
        /// </summary>
        public Boolean IsServicesPackage { get; set; }
        public int Sequence { get; set; }
        public long CategoryId { get; set; }

        public DateTime PurchaseDate { get; set; }
        public List<BIPackagePurchaseActivity> ActivityLogs { get; set; }
        public int? MaxRedemptions { get; set; }

        /// <summary>
        /// Example: MaxRedemptions 5 returns 5, while MaxRedemptions null or 0 with
        /// TotalServicesIncluded 3 returns 3. A negative MaxRedemptions also falls back.
        /// </summary>
        public long TotalRedemptions
        {
            get
            {
                if (MaxRedemptions.GetValueOrDefault(0) > 0)
                {
                    return MaxRedemptions.Value;
                }
                return TotalServicesIncluded;
            }
        }

        public string TotalItemsLabel { get; set; }
        public string LimitationDescription { get; set; }
        public string LimitationSubDescription { get; set; }
        public string ItemsDescription { get; set; }
        public string ExpiryLongDescription { get; set; }
        public decimal? LimitHours { get; set; }
        public decimal? HoursRedeemed { get; set; }

        /// <summary>
        /// Example: LimitHours 10 and HoursRedeemed 2.5 give 7.5. If either value is null, the
        /// result is null, not the full limit. The result goes negative when the redeemed hours
        /// exceed the limit.
        /// </summary>
        public decimal? HoursLeft
        {
            get
            {
                decimal? hoursLeft = null;
                if (HoursRedeemed.HasValue && LimitHours.HasValue)
                {
                    hoursLeft = LimitHours.Value - HoursRedeemed.Value;
                }
                return hoursLeft;
            }
        }

        public bool AutoRedeem { get; set; }
        public bool CanCustomerCancel { get; set; }
        public string PaymentFrequency { get; set; }
        public bool IsAutorenewed { get; set; }
        public bool IsOngoingPayment { get; set; }
        public long? PlanLength { get; set; }
        public BISubscriptionDetail SubscriptionDetail { get; set; }
        public BILoyaltyDiscount AppliedDiscount { get; set; }
        public List<string> FormUrls { get; set; }
		

		#endregion Properties

		#region Constructors

		/// <summary>
		/// SubscriptionDetail, AppliedDiscount and FormUrls are not created here and start null.
		/// </summary>
		public BIPackage()
        {
            this.ItemSummary = new List<string>();
            this.Services = new List<BIPackageService>();
            this.AvailableLocations = new List<BICompanyLocation>();
            this.PackageOptions = new BIPackageOptions();
            this.PackagePhotos = new List<BIPackagePhoto>();
            this.ActivityLogs = new List<BIPackagePurchaseActivity>();
            this.AdditionalCharges = new List<BIServiceCharge>();
        }

        #endregion Constructors

        /// <summary>
        /// Day numbers for IsAvailableOn, as System.DayOfWeek numbers them.
        /// </summary>
        public static class DAY_OPTIONS
        {
            public const long SUNDAY = 0, MONDAY = 1, TUESDAY = 2, WEDNESDAY = 3, THURSDAY = 4, FRIDAY = 5, SATURDAY = 6;
        }

        #region Methods

        /// <summary>
        /// Maps a day number to its redeem flag. Example: 3 returns RedeemWednesday, and any value
        /// outside 0 to 6, such as 7 or -1, returns false.
        /// </summary>
        public bool IsAvailableOn(long pDayOfWeek)
        {
            switch (pDayOfWeek)
            {
                case 0:
                    return PackageOptions.RedeemSunday;
                case 1:
                    return PackageOptions.RedeemMonday;
                case 2:
                    return PackageOptions.RedeemTuesday;
                case 3:
                    return PackageOptions.RedeemWednesday;
                case 4:
                    return PackageOptions.RedeemThursday;
                case 5:
                    return PackageOptions.RedeemFriday;
                case 6:
                    return PackageOptions.RedeemSaturday;
                default:
                    return false;
            }
        }

        #endregion Methods
    }
}
