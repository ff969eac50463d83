/*
 * Represents one purchased package as a SQLite row keyed by PackagePurchaseId. An instance is
 * either built empty for the database layer or copied field by field from a BIPackage. The copying
 * constructor also turns the package's services into PackagedServiceQuantity children that carry
 * the same user and purchase ids, so the OneToMany relation can link them back through their
 * PackagePurchaseId foreign key. The related package, last-redeemed service and service quantities
 * are filled only on reads that load children, because each relation is marked CascadeRead.
 * Equality and hashing use only PackagePurchaseId, so two instances for the same purchase match
 * even when their other fields differ.
 */
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;

namespace SharedCore.Domain
{
    public class APPUserPackages
    {
        /// <summary>
        /// The id is taken from the source purchase rather than generated, so it must be unique for
        /// each row in the table.
        /// </summary>
        [PrimaryKey, Indexed]
        public long PackagePurchaseId { get; set; }

        [ForeignKey(typeof(APPPackage))]
        public long PackageId { get; set; }
        [ForeignKey(typeof(APPUser))]
        public long UserId { get; set; }
        [ForeignKey(typeof(APPCompanyLocation))]
        public long LocationId { get; set; }
        /// <summary>
        /// Filled from PackageId only when the row is read with its children; a plain row read
        /// leaves it null.
        /// </summary>
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public APPPackage Package { get; set; }

        public string PackageName { get; set; }
        public string LocationName { get; set; }
        [ForeignKey(typeof(APPService))]
        public long LastRedeemedServiceId { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public APPService LastRedeemedService { get; set; }
        public DateTime? LastRedeemedOn { get; set; }
        public DateTime? PurchaseExpirationDate { get; set; }
        public bool IsExpired { get; set; }
        public long TotalServicesIncluded { get; set; }
        public long TotalRedemptions { get; set; }
        public long TotalItemsRedeemed { get; set; }
        [OneToMany(CascadeOperations = CascadeOperation.CascadeRead)]
        public List<PackagedServiceQuantity> PackagedServiceQuantity { get; set; }

        /// <summary>
        /// This is not stored as a column, so objects read back from the database hold false here;
        /// only the BIPackage constructor sets it.
        /// </summary>
        [Ignore]
        public bool AutoRedeem { get; set; }
        public bool AvailableSunday { get; set; }
        public bool AvailableMonday { get; set; }
        public bool AvailableTuesday { get; set; }
        public bool AvailableWednesday { get; set; }
        public bool AvailableThursday { get; set; }
        public bool AvailableFriday { get; set; }
        public bool AvailableSaturday { get; set; }
        public int? MaxRedemptions { get; set; }
        public string Status { get; set; }
        public decimal Total { get; set; }
        public DateTime PurchaseDate { get; set; }
        public string PackageType { get; set; }
        public decimal? LimitHours { get; set; }
        public decimal? HoursRedeemed { get; set; }
        public decimal? HoursLeft { get; set; }
        public bool CanCustomerCancel { get; set; }
        public string PaymentFrequency { get; set; }
        public bool IsAutorenewed { get; set; }
        public bool IsOngoingPayment { get; set; }
        public long? PlanLength { get; set; }
        public string ExpiryDescription { get; set; }
        /// <summary>
        /// Like AutoRedeem, this and PackageOptions are not persisted and are null on objects
        /// loaded from the database.
        /// </summary>
        [Ignore]
        public BISubscriptionDetail SubscriptionDetail { get; set; }
        [Ignore]
        public BIPackageOptions PackageOptions { get; set; }

        /// <summary>
        /// This constructor is used when rows are materialised; starting with an empty list keeps
        /// PackagedServiceQuantity non-null before children are loaded.
        /// </summary>
        public APPUserPackages() 
        {
            PackagedServiceQuantity = new List<PackagedServiceQuantity>();
        }

        public APPUserPackages(BIPackage pItem) 
        {
            PackagePurchaseId = pItem.PackagePurchaseId;
            PackageId = pItem.PackageId;
            PackageName = pItem.PackageName;
            UserId = pItem.UserId;
            LocationId = pItem.LocationId;
            LocationName = pItem.LocationName;
            LastRedeemedServiceId = pItem.LastRedeemedServiceId;
            LastRedeemedOn = pItem.LastRedeemedOn;
            PurchaseExpirationDate = pItem.PurchaseExpirationDate;
            IsExpired = pItem.IsExpired;
            TotalServicesIncluded = pItem.TotalServicesIncluded;
            TotalRedemptions = pItem.TotalRedemptions;
            TotalItemsRedeemed = pItem.TotalItemsRedeemed;            

            // A null Services collection leaves an empty list rather than null.
            PackagedServiceQuantity = new List<PackagedServiceQuantity>();
            if (pItem.Services != null)
            {
                pItem.Services.ForEach(r =>
                {
                    // Each child gets this package's purchase id, which together with its service
                    // id forms the child's generated key.
                    PackagedServiceQuantity.Add(new PackagedServiceQuantity(r, pItem.UserId, pItem.PackagePurchaseId));
                });
            }
            // BIPackage.IsAvailableOn evaluates each weekday separately, and each result is stored
            // as its own column.
            AvailableSunday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.SUNDAY);
            AvailableMonday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.MONDAY);
            AvailableTuesday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.TUESDAY);
            AvailableWednesday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.WEDNESDAY);
            AvailableThursday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.THURSDAY);
            AvailableFriday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.FRIDAY);
            AvailableSaturday = pItem.IsAvailableOn(BIPackage.DAY_OPTIONS.SATURDAY);

            AutoRedeem = pItem.AutoRedeem;
            Total = pItem.Total;
            MaxRedemptions = pItem.MaxRedemptions;
            // Status is copied from PackagePurchaseStatus, not from a property of the same name.
            Status = pItem.PackagePurchaseStatus;
            PurchaseDate = pItem.PurchaseDate;
            PackageType = pItem.PackageType;
            LimitHours = pItem.LimitHours;
            HoursRedeemed = pItem.HoursRedeemed;
            HoursLeft = pItem.HoursLeft;
            CanCustomerCancel = pItem.CanCustomerCancel;
            PaymentFrequency = pItem.PaymentFrequency;
            IsAutorenewed = pItem.IsAutorenewed;
            IsOngoingPayment = pItem.IsOngoingPayment;
            PlanLength = pItem.PlanLength;
            ExpiryDescription = pItem.ExpiryDescription;
            SubscriptionDetail = pItem.SubscriptionDetail;
            PackageOptions = pItem.PackageOptions;
        }

        public override int GetHashCode()
        {
            return PackagePurchaseId.GetHashCode();
        }

        /// <summary>
        /// Null, or any object that is not an APPUserPackages, is unequal; otherwise only the
        /// purchase ids are compared, which matches GetHashCode.
        /// </summary>
        public override bool Equals(object obj)
        {
            APPUserPackages other = obj as APPUserPackages;
            if (other == null)
            {
                return false;
            }

            return Object.Equals(PackagePurchaseId, other.PackagePurchaseId);
        }
    }
}
