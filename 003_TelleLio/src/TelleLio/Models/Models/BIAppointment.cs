/*
 * Appointment view model carrying booking, payment, cancellation, class, cart and processing-time
 * data for one appointment, plus two derived flags. IsDelinquent reads the package, balance, cart,
 * status and payment fields to decide whether a required payment is outstanding. CancelledByClient
 * compares CancelledBy with CustomerId. The constructor fills most nested objects and lists with
 * empty instances so readers can enumerate them without null checks. Every TimeSpan field goes
 * through TimeSpanJsonConverter when Newtonsoft serializes the object.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using TelleLio.Models.Enums;

namespace TelleLio.Models.Models
{
    public class BIAppointment : BaseSchedulableModel
    {
        /// <summary>
        /// Guests, RecurringGroup, CreatedBy, PaymentTransaction, DepositTransaction and
        /// AppliedDiscount are not created here and stay null until assigned, unlike the
        /// collections and objects set below.
        /// </summary>
        public BIAppointment()
        {
            Notes = new List<BINote>();
            CancellationOptions = new BIServiceCancellationOptions();
            PackageOptions = new BIPackageOptions();
            Location = new BICompanyLocation();
            Employee = new BIEmployee();
            ChatHistory = new List<BIChat>();
            AfterCare = new List<BIForm>();
            Photos = new List<string>();
            MobileAddress = new BIAddress();
            Customer = new BIUser();
            PreviousSettings = new BIAppointmentPrevValues();
            Equipment = new List<BIEquipment>();
            PurchasedAddOns = new List<BIAddOn>();
            DelinquentAddOns = new List<BIAddOn>();
            AvailableAddOns = new List<BIAddOn>();
            Quote = new BIQuote();
            Review = new BIAppointmentReview();
            PackagesAvailableIn = new List<BIPackage>();
            AvailableDiscounts = new List<BIServiceDiscount>();
            Participants = new List<BIClassParticipant>();
            Forms = new List<BIFormExt>();
        }

        /// <summary>
        /// Computed on every read, never stored. Example: no package, a required deposit of 20 with
        /// 10 paid, cart open, status not complete and balance unset gives true; the same
        /// appointment with PackageId set gives false.
        /// </summary>
        public bool IsDelinquent
        {
            get
            {
                // Appointments booked under a package are never delinquent; every check below
                // applies only when PackageId is null.
                if (!PackageId.HasValue)
                {
                    // IsBalanceSet guards Balance, so the default 0 of an unset balance does not
                    // count as settled. A set balance of zero or less clears delinquency.
                    if (IsBalanceSet && Balance <= 0)
                    {
                        return false;
                    }
                    // A completed cart or a Complete status each clears delinquency before the
                    // payment flags are examined.
                    if (CartCompleted)
                    {
                        return false;
                    }
                    if (StatusId == AppointmentStatus.Complete)
                    {
                        return false;
                    }
                    // Delinquent when full payment is required but Paid is false, or a deposit is
                    // required and DepositPaid is below DepositAmount, for example 25 due with 20
                    // paid.
                    if ((IsFullPaymentRequired && !Paid) || (DepositRequired && DepositAmount > DepositPaid))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// True only when CancelledBy holds the customer's own id. A null CancelledBy or any other
        /// id gives false; for example, CancelledBy 42 with CustomerId 42 gives true.
        /// </summary>
        public bool CancelledByClient
        {
            get
            {
                if (CancelledBy.HasValue)
                {
                    if (CancelledBy.Value == CustomerId)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public BIAppointmentReview Review { get; set; }
        public List<BIClassParticipant> Participants { get; set; }

        public long AppointmentId { get; set; }

        public Guid? AppointmentGuid { get; set; }

        public long CompanyId { get; set; }

        public long LocationId { get; set; }

        public string LocationName { get; set; }

        public string TimeZone { get; set; }

        public BICompanyLocation Location { get; set; }

        public long ServiceId { get; set; }

        public string ServiceName { get; set; }

        public long EmployeeId { get; set; }

        public string EmployeeName { get; set; }

        public string EmployeeFirstName { get; set; }

        public string EmployeeLastName { get; set; }

        public BIEmployee Employee { get; set; }

        public BITransactionHistory PaymentTransaction { get; set; }

        /// <summary>
        /// Decides whether IsDelinquent applies at all: any value, even 0, exempts the appointment.
        /// </summary>
        public long? PackageId { get; set; }

        public long? PackagePurchaseId { get; set; }

        public string AppliedPackageName { get; set; }

        public string AppliedPackageType { get; set; }

        public DateTime AppointmentDate { get; set; }

        public string AppointmentDateStr { get; set; }

        /// <summary>
        /// StartTime and EndTime are TimeSpans, so their JSON goes through TimeSpanJsonConverter
        /// rather than Newtonsoft's default handling.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan StartTime { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan EndTime { get; set; }

        public BIAppointmentStatus Status { get; set; }

        public string SpecialRequest { get; set; }

        /// <summary>
        /// Read by IsDelinquent together with DepositAmount and DepositPaid; a deposit counts as
        /// outstanding only when this flag is true.
        /// </summary>
        public bool DepositRequired { get; set; }

        public decimal DepositAmount { get; set; }

        public decimal DepositPaid { get; set; }

        public BITransactionHistory DepositTransaction { get; set; }

        public long PointsRedeemed { get; set; }

        public long PointsAwarded { get; set; }

        public decimal Price { get; set; }

        public decimal Tax { get; set; }

        public decimal CompanyTaxPercent { get; set; }

        public decimal Total { get; set; }

        /// <summary>
        /// Consulted by IsDelinquent only when IsFullPaymentRequired is true.
        /// </summary>
        public bool Paid { get; set; }

        public decimal PaidAmount { get; set; }

        /// <summary>
        /// Consulted by IsDelinquent only when IsBalanceSet is true.
        /// </summary>
        public decimal Balance { get; set; }

        public bool IsConfirmationRequiredForService { get; set; }

        public BIServiceDiscount AppliedDiscount { get; set; }

        public BIServiceCancellationOptions CancellationOptions { get; set; }

        public BIPackageOptions PackageOptions { get; set; }

        public string SpecialAdminInstructions { get; set; }

        public List<BINote> Notes { get; set; }

        public List<BIChat> ChatHistory { get; set; }

        public string Details { get; set; }

        public List<BIForm> AfterCare { get; set; }

        public List<string> Photos { get; set; }

        public bool IsMobile { get; set; }

        public BIAddress MobileAddress { get; set; }

        public bool IsClassAppointment { get; set; }

        public bool IsServiceAppointment { get; set; }

        public DateTime CreatedOn { get; set; }

        public BIUser CreatedBy { get; set; }

        public DateTime UpdatedOn { get; set; }

        public string UpdatedByName { get; set; }

        /// <summary>
        /// Compared with CancelledBy in CancelledByClient to tell a client cancellation from any
        /// other.
        /// </summary>
        public long CustomerId { get; set; }

        public BIUser Customer { get; set; }

        public string CustomerName { get; set; }

        public string CustomerFirstName { get; set; }

        public string CustomerLastName { get; set; }

        public long MaxParticipants { get; set; }

        public long NumberOfParticipants { get; set; }

        public long SpotsLeft { get; set; }

        public BIAppointmentPrevValues PreviousSettings { get; set; }

        public bool IsReviewed { get; set; }

        public bool ReviewSkipped { get; set; }

        public bool IsLate { get; set; }

        public bool IsNoShow { get; set; }

        public long? NoteId { get; set; }

        public long UnreadChatCount { get; set; }

        public bool IsFollowUp { get; set; }

        public bool IsRecurring { get; set; }

        public string Colour { get; set; }

        public bool AdminOverride { get; set; }

        public List<BIEquipment> Equipment { get; set; }

        /// <summary>
        /// Together with Paid, makes an unpaid appointment delinquent in IsDelinquent.
        /// </summary>
        public bool IsFullPaymentRequired { get; set; }

        public bool IsBalanceSet { get; set; }

        public BIQuote Quote { get; set; }

        public string AddOnsSummary { get; set; }

        public List<BIAddOn> PurchasedAddOns { get; set; }

        public List<BIAddOn> DelinquentAddOns { get; set; }

        public List<BIAddOn> AvailableAddOns { get; set; }

        public string InterfaceLink { get; set; }

        public DateTime LastChange { get; set; }


        public long FormDataId { get; set; }

        public bool RequestedStaff { get; set; }

        public bool RequestNoteCreated { get; set; }

        public bool CompletionNoteCreated { get; set; }

        /// <summary>
        /// Null means no canceller is recorded; when set, it holds an id compared against
        /// CustomerId.
        /// </summary>
        public long? CancelledBy { get; set; }

        public string CancelledByName { get; set; }

        public DateTime CancelledOn { get; set; }

        public bool ExternalBookableOnly { get; set; }

        public decimal CartExtPmt { get; set; }

        public decimal CartExtTip { get; set; }

        public long? BookCartId { get; set; }

        public long CartId { get; set; }

        /// <summary>
        /// When true, IsDelinquent returns false regardless of the payment flags.
        /// </summary>
        public bool CartCompleted { get; set; }

        public bool ReminderSent { get; set; }

        public DateTime? ReminderSentOn { get; set; }

        public bool ConfirmationReceived { get; set; }

        public DateTime? ConfirmationReceivedOn { get; set; }

        public bool CancellationReceived { get; set; }

        public DateTime? CancellationReceivedOn { get; set; }

        public bool ArrivalReceived { get; set; }

        public DateTime? ArrivalReceivedOn { get; set; }

        public bool CheckedIn { get; set; }

        public DateTime? CheckedInOn { get; set; }

        public List<BIPackage> PackagesAvailableIn { get; set; }

        public List<BIServiceDiscount> AvailableDiscounts { get; set; }

        public bool CustomerHasPhoto { get; set; }

        public DateTime? CustomerLastChangedOn { get; set; }

        public bool EmployeeHasPhoto { get; set; }

        public DateTime? EmployeeLastChangedOn { get; set; }

        public long ClassScheduleMasterId { get; set; }

        public List<BIFormExt> Forms { get; set; }

        public long NumberOfRequiredForms { get; set; }

        public long NumberOfCompletedForms { get; set; }

        public bool PriceHidden { get; set; }

        public bool SpecificEmployeeSelected { get; set; }

        public int? Qty { get; set; }

        //Recurring
        public long? RecurringGroupId { get; set; }

        public BIAppointmentRecurringGroup RecurringGroup { get; set; }

        //Cart
        public long? CartItemId { get; set; }

        public bool IsForGuest { get; set; }

        /// <summary>
        /// Not created by the constructor, so null until assigned.
        /// </summary>
        public List<BIGuestInformation> Guests { get; set; }

        public bool HasProcessingTime { get; set; }

        public DateTime? ProcessingStart { get; set; }

        public DateTime? ProcessingEnd { get; set; }

        /// <summary>
        /// Nullable TimeSpans, also routed through TimeSpanJsonConverter; null means no value was
        /// set.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? ProcessingStartTime { get; set; }

        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan? ProcessingEndTime { get; set; }

        public bool IsProcessingAppt { get; set; }

        public long? ProcessingApptID { get; set; }

        public string ProcessingStartStr { get; set; }

        public string ProcessingEndStr { get; set; }
    }
}
