/*
 * Bookable service model holding pricing, deposit, consultation, mobile, package, add-on and
 * quantity settings. Three derived checks decide payment. IsPaymentRequired and
 * IsPaymentRequiredOverride combine the full-payment and deposit flags with IsPaymentEnabled,
 * inherited from BaseModel, and a positive price; IsCreditCardRequired also counts a positive
 * cancellation charge. The constructor fills most lists with empty instances. Locations,
 * DiscountCodes, VariablePrice, ServicePreReqs and the mobile, special and cancellation options
 * stay null.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIService : BaseModel
    {
        /// <summary>
        /// Empty lists and an empty InAppConsultationOption let callers enumerate and read them
        /// without null checks.
        /// </summary>
        public BIService()
        {
            Photos = new List<BIServicePhoto>();
            LocationIds = new List<long>();
            PackageOptions = new List<BIPackageOptions>();
            PackagesAvailableIn = new List<BIPackage>();
            InAppConsultationOption = new BIServiceConsultationOption();
            PreRequisiteServices = new List<BIService>();
            Employees = new List<BIEmployee>();
            ConsultationEmployees = new List<BIEmployee>();
            AddOns = new List<BIAddOn>();
            AvailableChargeOptions = new List<BIServiceCharge>();
        }

        /// <summary>
        /// Needs three things: full payment or a deposit required, payment enabled, and Price above
        /// 0. A deposit-required service priced 0 gives false.
        /// </summary>
        public bool IsPaymentRequired
        {
            get
            {
                if (IsFullPaymentRequired || IsDepositRequired)
                {
                    if (IsPaymentEnabled)
                    {
                        return Price > 0 ? true : false;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Variant for caller-supplied overrides. pDepositOverride must be above 0 even when full
        /// payment is required; then either Price or pPriceOverride above 0 suffices. Example:
        /// Price 0, pPriceOverride 50 and pDepositOverride 10 gives true; with pDepositOverride 0
        /// it gives false.
        /// </summary>
        public bool IsPaymentRequiredOverride(decimal pPriceOverride, decimal pDepositOverride)
        {
            if (IsFullPaymentRequired || IsDepositRequired)
            {
                if (pDepositOverride > 0 && IsPaymentEnabled)
                {
                    return Price > 0 || pPriceOverride > 0;
                }
            }
            return false;
        }

        /// <summary>
        /// The null check is needed because the constructor does not create CancellationOptions. A
        /// free service with a cancellation charge of 15 still requires a card.
        /// </summary>
        public bool IsCreditCardRequired
        {
            get
            {
                return IsPaymentRequired || (CancellationOptions != null && CancellationOptions.CancellationCharge > 0);
            }
        }

        public long ServiceId { get; set; }

        public long CompanyId { get; set; }

        public string ServiceName { get; set; }

        public long ServiceTypeId { get; set; }

        public string ShortDesc { get; set; }

        public string LongDesc { get; set; }

        /// <summary>
        /// Compared with 0 in both payment checks; a zero price turns off IsPaymentRequired.
        /// </summary>
        public decimal Price { get; set; }

        public decimal? PenaltyPrice { get; set; }

        public long LengthMins { get; set; }

        public BIServiceConsultationOption InAppConsultationOption { get; set; }

        public string InStoreConsultationOption { get; set; }

        public long InStoreConsultationId { get; set; }

        public bool InStoreConsultation { get; set; }

        public string InStoreConsultationMessage { get; set; }

        public long ServiceCategoryId { get; set; }

        public string ServiceCategoryName { get; set; }

        public bool IsConfirmationRequried { get; set; }

        public List<long> LocationIds { get; set; }

        public List<BIServicePhoto> Photos { get; set; }

        public bool HasDetails { get; set; }

        public string DepositType { get; set; }

        public decimal DepositValue { get; set; }

        public bool IsPackaged { get; set; }

        public decimal Tax { get; set; }

        public bool HideStaffSelectionDuringBooking { get; set; }

        public bool HideSelectAnyoneDuringBooking { get; set; }

        public List<BICompanyLocation> Locations { get; set; }

        public List<BIEmployee> Employees { get; set; }
        public List<BIEmployee> ConsultationEmployees { get; set; }

        public BIServiceMobileOptions MobileOptions { get; set; }

        public BIServiceSpecialOptions SpecialOptions { get; set; }

        /// <summary>
        /// May be null; IsCreditCardRequired guards it before reading CancellationCharge.
        /// </summary>
        public BIServiceCancellationOptions CancellationOptions { get; set; }

        public List<BIServiceDiscount> DiscountCodes { get; set; }
        public List<BIPackageOptions> PackageOptions { get; set; }

        public List<BIPackage> PackagesAvailableIn { get; set; }

        public List<BIService> PreRequisiteServices { get; set; }

        public BIPriceMasterCollection VariablePrice { get; set; }

        public BIServicePreReq ServicePreReqs { get; set; }

        /// <summary>
        /// Either flag opens the payment checks, but neither requires payment without
        /// IsPaymentEnabled and a positive price.
        /// </summary>
        public bool IsFullPaymentRequired { get; set; }

        public bool IsDepositRequired { get; set; }

        public string InterfaceLink { get; set; }

        public int Sequence { get; set; }

        public bool NotBookableOnline { get; set; }

        public bool MobileOnly { get; set; }

        public string Colour { get; set; }

        public bool HasProcessingTime { get; set; }

        public long ProcessingTimeBeginsMins { get; set; }

        public long ProcessingTimeLastsMins { get; set; }

        public BIMessagePrompt CanBeBooked { get; set; }

        public long LoyaltyPointsRequired { get; set; }

        public long LoyaltyPointsRewarded { get; set; }

        public bool AddOnsAllowed { get; set; }

        public List<BIAddOn> AddOns { get; set; }

        public bool ExternalBookableOnly { get; set; }

        public bool HidePrice { get; set; }

        public List<BIServiceCharge> AvailableChargeOptions { get; set; }

        public bool IsMultiQtyService { get; set; }

        public int? MinQty { get; set; }

        public int? MaxQty { get; set; }

        public bool? IsPriceByQty { get; set; }

        public string QtyPromptMessage { get; set; }

        public string QtyPromptLabel { get; set; }
    }
}
