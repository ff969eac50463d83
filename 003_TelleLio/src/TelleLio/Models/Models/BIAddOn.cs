/*
 * Data holder for an add-on that can be linked to services and locations, carrying its pricing,
 * duration, purchase state and package and employee links. It has no behaviour beyond starting its
 * two lists empty.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIAddOn
    {
        /// <summary>
        /// Services and Locations start empty so callers can add to them without a null check;
        /// VariablePrice is not set here and stays null until assigned.
        /// </summary>
        public BIAddOn()
        {
            Services = new List<BIService>();
            Locations = new List<BICompanyLocation>();
        }
        public long AppointmentAddOnId { get; set; }
        public long AddOnId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string ShortDescription { get; set; }
        public decimal Price { get; set; }
        public decimal SubTotal { get; set; }
        /// <summary>
        /// The nullable ids here and below, SpecialPriceId, PackageId, PackagePurchaseId and
        /// EmployeeId, hold null rather than zero when unset, unlike the plain long ids above,
        /// which default to zero.
        /// </summary>
        public long? SpecialPriceId { get; set; }
        public BIPriceMasterCollection VariablePrice { get; set; }
        public long TimeInMinutes { get; set; }
        public bool Active { get; set; }
        public bool IsPurchased { get; set; }
        public bool IsDelinquent { get; set; }
        public long Points { get; set; }
        public long CategoryId { get; set; }
        public string Photo { get; set; }
        public bool AvailableForAnyService { get; set; }
        public bool AllowMultipleQuantities { get; set; }
        public long QuantityPurchased { get; set; }
        public List<BIService> Services { get; set; }
        public List<BICompanyLocation> Locations { get; set; }
        public string ExternalProductId { get; set; }
        public decimal Tax { get; set; }
        public long ApptPaymentTransactionId { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public string PackageName { get; set; }
        public long? EmployeeId { get; set; }
        public bool AllowChangeEmployee { get; set; }
        public decimal? DiscountedSubtotal { get; set; }
        /// <summary>
        /// The service as priced with this add-on; its LengthMins is the appointment's length with it.
        /// </summary>
        public BIService ServicesForPricingTier { get; set; }
        public decimal Discount { get; set; }
    }
}
