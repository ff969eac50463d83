using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// One line of a quote: a service with its time, place, employee, package use and full price
    /// breakdown.
    /// </summary>
    public class BIQuoteItem : BaseModel
    {
        #region Properties

        public long ItemId { get; set; }
        public long ServiceId { get; set; }//only used when adding a new service to the quote, employee does a find, search and we get ID
        public DateTime RequestedDate { get; set; }
        /// <summary>
        /// The converter controls how EndTime is read and written as JSON. Without it, Newtonsoft's
        /// default TimeSpan handling applies.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? EndTime { get; set; }
        public long ServicePaddingTimeMins { get; set; }
        public long ServiceLengthMins { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; } //If this is not null, then when writing, is going to use this data instead of dealing 
                                                  //with the packages and overriding prices.
        public string AppliedPackageName { get; set; }
        public string AppliedPackageType { get; set; }
        public Boolean IsMobile { get; set; }
        public BICompanyLocation Location { get; set; }
        public long? LocationId { get; set; }//Only used when adding a new service to the quote
        public BIUserMin Employee { get; set; }
        public long? EmployeeId { get; set; }//Only used when adding a new service to the quote
        public DateTime AddedOn { get; set; }
        public decimal BaseServicePrice { get; set; }
        public decimal ServicePrice { get; set; } = 0;
        public decimal AddOnPrice { get; set; } = 0;
        public List<BIAddOn> AddOns { get; set; }
        public decimal DiscountAmount { get; set; } = 0;
        public decimal TaxAmount { get; set; }
        public decimal TaxAmountAddedForPayment { get; set; }
        public decimal DistanceAmount { get; set; } = 0;
        /// <summary>
        /// FinalPrice and the other amounts default to 0 and are not derived from one another in
        /// this class.
        /// </summary>
        public decimal FinalPrice { get; set; } = 0;

        public List<BIServiceCharge> AdditionalCharges { get; set; }
        public List<BIServiceCharge> AvailableChargeOptions { get; set; }
        public decimal Balance { get; set; } = 0;

        public decimal SubTotal { get; set; } = 0;
        public string DepositType { get; set; }
        public decimal DepositValue { get; set; } = 0;
        public decimal DepositValueBeforeAddlCharge { get; set; } = 0;
        public decimal CancellationTimeHrs { get; set; } = 0;
        public decimal CancellationCharge { get; set; } = 0;
        public bool CancellationCCRequired { get; set; } = false;
        public decimal MobileAdditionalPrice { get; set; } = 0;
        public long MobileMaxDistance { get; set; } = 0;
        public string MobileOutisdeMaxDistanceType { get; set; }
        public decimal MobileOutsideMaxDistancePrice { get; set; } = 0;
        public string Currency { get; set; }
        /// <summary>
        /// Nullable, so an absent value differs from 0, unlike MobileMaxDistance, which reads 0
        /// when unset.
        /// </summary>
        public long? MobileFreeDistance { get; set; }
        /// <summary>
        /// This value is set when the appointment for this item is created on the quote
        /// </summary>
        public long? AppointmentId { get; set; }

        /// <summary>
        ///  This value set by app individually during data load.
        /// </summary>
        public Boolean IsExpired { get; set; } = false;
        public List<BIPackage> PackagesAvailableIn { get; set; }
        public decimal Gratuity { get; set; } = 0;
        public BILoyaltyDiscount AppliedDiscount { get; set; }
        public decimal TotalPaid { get; set; } = 0;
        public Boolean HidePrice { get; set; }

        /// <summary>
        /// Indicates if the current service is within an InProgress transaction
        /// This prevents service reassignment calculation during "booking" process
        /// when InProgress items have already been reserved
        /// Set in service layer to indicate that pricing engine should not reevaluate
        /// </summary>
        public Boolean InCompletedCart { get; set; }


        public string ServicePriceMessage { get; set; }
        public BIPriceMaster SpecialPrice { get; set; }
        public Boolean DisableDiscount { get; set; }
        public decimal RedeemedAmount { get; set; } = 0;
        //Temporary to link created cart with internal cart id to check what we can convert to downpayment not to quote already in cart.
        public long? CartItemId { get; set; }
        //to support separation of processing time and service duration, have flag and models to have access to values
        public bool ServiceHasProcessingTime { get; set; }
        public long? DefaultProcessingTime { get; set; }
        public long? DefaultProcessingLength { get; set; }

        //Special properties for Deposit charge calculations
        public decimal DepositAdditionalCharge { get; set; }
        public decimal DepositTax { get; set; } 
        #endregion Properties

        #region Constructors

        /// <summary>
        /// The four lists start empty. Location, Employee, AppliedDiscount and SpecialPrice stay
        /// null until set.
        /// </summary>
        public BIQuoteItem()
        {
            this.PackagesAvailableIn = new List<BIPackage>();
            this.AdditionalCharges = new List<BIServiceCharge>();
            this.AvailableChargeOptions = new List<BIServiceCharge>();
            this.AddOns = new List<BIAddOn>();
            // default(TimeSpan?) is null, so a new item has no end time.
            this.EndTime = default(TimeSpan?);
        }

        #endregion Constructors
    }
}
