/*
 * Stores how many of one service were included in a purchased package and how many remain, as
 * SQLite rows linked to APPUserPackages by PackagePurchaseId. The string primary key is derived
 * from the purchase id and the service id. Equality and hashing use only that key.
 */
using TelleLio.Models.Models;
using SQLiteNetExtensions.Attributes;
using System;
using SQLite;
using SQLiteNetExtensions;

namespace SharedCore.Domain
{
    public class PackagedServiceQuantity
    {
        [PrimaryKey]
        public string PackagePurchaseServiceId { get; set; }
        [ForeignKey(typeof(APPUserPackages))]        
        public long PackagePurchaseId { get; set; }
        [ForeignKey(typeof(APPService))]
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        [ManyToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public APPService Service { get; set; }
        public long UserId { get; set; }
        public long NumberAvailable { get; set; }
        public long TotalIncluded { get; set; }
        public long ServiceTypeId { get; set; }


        public PackagedServiceQuantity() { }

        public PackagedServiceQuantity(BIPackageService pSvc, long pUserId, long pPurchasePackageId)
        {
            ServiceName = pSvc.ServiceName;
            PackagePurchaseId = pPurchasePackageId;
            UserId = pUserId;
            ServiceId = pSvc.ServiceId;
            NumberAvailable = pSvc.NumberAvailable;
            TotalIncluded = pSvc.TotalIncluded;
            ServiceTypeId = pSvc.ServiceTypeId;
            // This call must come after PackagePurchaseId and ServiceId are assigned, because
            // GenerateId reads both.
            PackagePurchaseServiceId = GenerateId();
        }

        public string GenerateId() 
        {
            // Joins the two ids as decimal text with no separator; for example, purchase 12 and
            // service 7 give "127".
            return PackagePurchaseId.ToString() + ServiceId.ToString();
        }

        public override int GetHashCode()
        {
            // PackagePurchaseServiceId is null after the parameterless constructor, and
            // GetHashCode throws in that state, so the key must be set first.
            return PackagePurchaseServiceId.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            PackagedServiceQuantity other = obj as PackagedServiceQuantity;
            if (other == null)
            {
                return false;
            }

            return Object.Equals(PackagePurchaseServiceId, other.PackagePurchaseServiceId);
        }
    }
}
