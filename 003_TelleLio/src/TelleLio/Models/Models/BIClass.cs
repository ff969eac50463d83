/*
 * Describes a schedulable class offering: identity, category, location, staff, pricing with
 * deposit, tax and discount, participant and waitlist limits, and create-time options such as
 * packages, schedules, cancellation and consultation settings. Two computed properties derive
 * payment needs. IsPaymentRequired combines the full-payment and deposit flags with
 * IsPaymentEnabled, inherited from BaseSchedulableModel, and a positive Price.
 * IsCreditCardRequired widens that to any positive cancellation charge. The constructor creates
 * most collection and option properties, so they start non-null.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIClass : BaseSchedulableModel
    {
        #region Properties

        public long ClassId { get; set; }
        public long CompanyId { get; set; }
        public string ClassName { get; set; }
        public string CategoryName { get; set; }
        public long CategoryId { get; set; }
        public string LocationName { get; set; }
        public long LocationId { get; set; }
        public string ShortDesc { get; set; }
        public string LongDesc { get; set; }
        /// <summary>
        /// Price defaults to 0, which keeps IsPaymentRequired false until a positive price is set.
        /// </summary>
        public decimal Price { get; set; } = 0;
        public string StaffName { get; set; }
        public long StaffId { get; set; }
        public Boolean IsFull { get; set; }
        public Byte[] StaffPhoto { get; set; }
        public long LengthMin { get; set; } = 0;
        public decimal Deposit { get; set; } = 0;
        public decimal Tax { get; set; } = 0;
        public decimal Discount { get; set; } = 0;
        public long NumberOfParticipants { get; set; } = 0;
        public long MinParticipants { get; set; } = 0;
        public long MaxParticipants { get; set; } = 0;
        public long NumberOfWaitlist { get; set; } = 0;
        public long MaxWaitlist { get; set; } = 0;
        public Boolean IsPackaged { get; set; }
        public List<BIServiceDiscount> DiscountCodes { get; set; }
        public bool IsWaitlistAvailable { get; set; }
        public bool AllowStaffOverlap { get; set; }

        #region CreateProperties

        public List<BIPackageOptions> PackageOptions { get; set; }
        public BIServiceSpecialOptions SpecialOptions { get; set; }
        public BIServiceCancellationOptions CancellationOptions { get; set; }
        public List<BIClassSchedule> Schedules { get; set; }
        public BIPriceMasterCollection VariablePrice { get; set; }
        public BIServiceConsultationOption InAppConsultationOption  { get; set; }
        public string InStoreConsultationOption { get; set; }
        public long InStoreConsultationId { get; set; }
        public bool InStoreConsultation { get; set; }
        public List<BIEmployee> ConsultationEmployees { get; set; }
        public List<BIService> PreRequisiteServices { get; set; }
        public BIServicePreReq ServicePreReqs { get; set; }
        public Boolean IsFullPaymentRequired { get; set; }
        public Boolean IsDepositRequired { get; set; }

        public BIMessagePrompt CanBeBooked { get; set; }
        public Boolean HidePrice { get; set; }
        public List<long> LocationIds { get; set; }


        public bool IsPaymentRequired
        {
            // All three parts must hold. Example: IsDepositRequired true, IsPaymentEnabled true
            // and Price 0 gives false; the same with Price 25 gives true.
            get { return (IsFullPaymentRequired || IsDepositRequired) && IsPaymentEnabled && Price > 0; }
        }

        public bool IsCreditCardRequired
        {
            // A card is needed when payment is required or the cancellation charge is above 0.
            // Example: no payment required but CancellationCharge 10 gives true. The null check
            // matters because CancellationOptions can be set to null after construction.
            get { return IsPaymentRequired || (CancellationOptions != null && CancellationOptions.CancellationCharge > 0); }
        }

        public bool IsMultiQtyService { get; set; }
        /// <summary>
        /// MinQty, MaxQty and IsPriceByQty are nullable, so an unset value differs from zero or
        /// false.
        /// </summary>
        public int? MinQty { get; set; }
        public int? MaxQty { get; set; }
        public bool? IsPriceByQty { get; set; }
        public string QtyPromptMessage { get; set; }
        public string QtyPromptLabel { get; set; }
        public string ServiceColorHex { get; set; }
        public int Sequence { get; set; }
        #endregion CreateProperties

        #endregion Properties

        #region Constructors

        /// <summary>
        /// VariablePrice, ConsultationEmployees, LocationIds and CanBeBooked are not created here
        /// and start null, so readers must check them before use.
        /// </summary>
        public BIClass()
        {
            this.PackageOptions = new List<BIPackageOptions>();
            this.Schedules = new List<BIClassSchedule>();
            this.CancellationOptions = new BIServiceCancellationOptions();
            this.SpecialOptions = new BIServiceSpecialOptions();
            this.DiscountCodes = new List<BIServiceDiscount>();
            this.InAppConsultationOption = new BIServiceConsultationOption();
            this.ServicePreReqs = new BIServicePreReq();
            this.PreRequisiteServices = new List<BIService>();
        }

        #endregion Constructors
    }
}
