/*
 * Holds one booking as the client app sees it, whether it starts from a stored appointment, a
 * bookable service or a class schedule slot, with each constructor filling the fields that source
 * carries. ApplyQuoteItem then writes a priced quote's figures into PricingDetails, add-on prices
 * and package fields, and GetMobileDistanceByStaff can find the nearest staff location for a
 * mobile visit. The create methods turn the item back into request objects for quoting, booking
 * and rescheduling. CopyFromReturn takes in the server's saved appointment. All of them read and
 * write the same public state, so the order of calls decides which values a request carries.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

using SharedCore.Helpers;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;

namespace SharedCore.Domain
{
    /// <summary>
    /// Mutable booking state shared by the constructors, ApplyQuoteItem and the request builders;
    /// CopyFromReturn copies only its public settable properties, so the public fields below are
    /// left as they are.
    /// </summary>
    public class APPAppointmentItem
    {
        #region class members
        /// <summary>
        /// A public field rather than a property, so the reflection copy in CopyFromReturn never
        /// overwrites it.
        /// </summary>
        public Dictionary<DateTime, List<BIAvailability>> DateTimeAvailabilities;

        /// <summary>
        /// Stays 0 unless the stored-appointment constructor copies the StatusId from the
        /// appointment's status.
        /// </summary>
        public long Status { get; set; }

        public  long AppointmentId { get; set; }
        public  long WaitListId { get; set; }
        public  BIUser Client { get; set; }
        public  long ClientId { get; set; }
        public  long QuoteItemId { get; set; }
        public  long CategoryId { get; set; }
        public  long ServiceId { get; set; }
        public  BIService Service { get; set; }
        public BICompanyLocation StoreLocation { get; set; }
        public bool IsMobile { get; set; }
        public APPAddress MobileAddress { get; set; }
        public BIEmployee Staff { get; set; }
        public TimeSpan TimeFrom { get; set; }
        public TimeSpan  TimeTo { get; set; }
        /// The length in minutes; setting it moves TimeTo.
        [Newtonsoft.Json.JsonIgnore]
        public long Duration { get => (long)(TimeTo - TimeFrom).TotalMinutes; set => TimeTo = TimeFrom + TimeSpan.FromMinutes(value); }
        public DateTime AppointmentDate { get; set; }

        public string PaymentId { get; set; }
        public string SpecialRequestMessage { get; set; }
        public List<byte[]> SpecialRequestPhotos { get; set; }
        public string SpecialAdminInstructions { get; set; }
        public APPUserPackages RedeemablePackage { get; set; }
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public string AppliedPackageName { get; set; }
        public string AppliedPackageType { get; set; }
        public long? CouponId { get; set; }

        public DateTime CreatedOn { get; set; }
        public bool CanReschedule { get; set; }
        public bool CanCancel { get; set; }
        public bool CanApprove { get; set; }

        public bool ExternalBookableOnly { get; set; }
        public BIServiceDiscount AppliedDiscount { get; set; }
        public bool IsConfirmationRequired { get; set; }
        public bool IsDepositRequired { get; set; }
        public decimal DepositAmt { get; set; }
        public decimal DepositPaid { get; set; }
        public bool IsFullPaymentRequired { get; set; }

        public bool IsDelinquent { get; set; }

        public bool IsPaymentRequired { get; set; }
        /// <summary>
        /// When a Service is attached, only the override arguments and the service flags decide;
        /// IsPaymentRequired is used only when Service is null. For example, with a deposit
        /// required, payment enabled, a Service.Price of 0, pOverride 25 and pDepositOverride 10,
        /// the result is true. With pDepositOverride 0 it is false even when full payment is
        /// required.
        /// </summary>
        public bool IsPaymentRequiredOverride(decimal pOverride, decimal pDepositOverride)
        {
            // Of the three constructors, only the BIService one sets Service. After a
            // BIAppointment load or CopyFromReturn it is null, so the stored IsPaymentRequired
            // flag is returned.
            if(Service != null)
            {
                  if(IsFullPaymentRequired || IsDepositRequired)
                    {

                    if(pDepositOverride > 0)
                    {
                        if(Service.IsPaymentEnabled)
                        {
                            // A positive override price can stand in for a zero service price.
                            return (Service.Price > 0 || pOverride > 0);
                        }
                        else
                        {
                            return false;
                        }

                    }
                        
                    else
                    {
                        return false;
                    }
                    

                    }
                else
                {
                    return false;
                }




            }


            return IsPaymentRequired;
        }
        public bool IsCreditCardRequired { get; set; }
        public string PaymentMethodHash { get; set; }
        public bool IsPaymentComplete { get; set; }
        public long ServiceType { get; set; }
        public string ServiceName { get; set; }
        public byte[] StaffPhoto { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public string LengthMin { get; set; }
        public bool IsReviewed { get; set; }
        public long FormDataId { get; set; }
        public string AftercareMessage { get; set; }
        public string AftercareTitle { get; set; }
        public List<BIChat> LatestChatLog { get; set; }
        public List<BINote> Notes { get; set; }
        public BIAppointmentPrevValues PreviousSettings { get; set; }
        public BITransactionHistory PaymentTransaction { get; set; }

        public bool IsNoShow { get; set; }
        public bool IsLate { get; set; }

        public bool IsClassAppointment { get; set; }
        public bool IsServiceAppointment { get; set; }

        public List<BIEquipment> Equipment { get; set; }

        public Dictionary<long, MapDistance> ClosestMobileLocationDistances { get; set; }
        /// <summary>
        /// The chosen nearest location: its FromLocationId goes out as the closest location in
        /// quote and booking requests, its DistanceKM as the quote distance and its DurationMin as
        /// the quote padding.
        /// </summary>
        public MapDistance MobileLocationDistance { get; set; }

        public List<BIPackage> PackagesAvailableIn { get; set; }
        public BIServiceCancellationOptions CancellationOptions { get; set; }

        public APPPricingDetails PricingDetails { get; set; }

        public long UnreadChatCount { get; set; }

        public bool SelectedSpecificEmployee { get; set; }
        public List<BIAddOn> SelectedAddOns { get; set; }
        public List<BIAddOn> AvailableAddOns { get; set; }

        public long NumberOfPaymentMethods { get; set; }

        public  long ReviewId { get; set; }
        public  decimal ReviewRating { get; set; }
        public  string ReviewComments { get; set; }

        public decimal CompanyTaxPercent { get; set; }

        public decimal CartExtPmt { get; set; }
        public decimal CartExtTip { get; set; }
        public long CartId { get; set; }

        public APPApptSubStatusDates SubStatusDates { get; set; }

        public long ClassScheduleMasterId { get; set; }

        public List<APPFormExt> Forms { get; set; }

        public int? Qty { get; set; }
        public bool HasSpecialPrice { get; set; }
        public bool ManuallyUnredeemedPackage { get; set; }
        public List<CustomizedItem> CustomizedItems { get; set; }
        /// The last payment step's result for this booking.
        [Newtonsoft.Json.JsonIgnore]
        public BasicResponseItem mLatestPaymentResult;

        /// <summary>
        /// Creates the dictionaries, the chat list, the photo list and an empty PricingDetails, so
        /// code that adds to them needs no null checks after this runs. The BIAppointment and
        /// BIService constructors chain here; the class constructor does not.
        /// </summary>
        public APPAppointmentItem()
        {
            Status = 0;
            DateTimeAvailabilities = new Dictionary<DateTime, List<BIAvailability>>();

            ClosestMobileLocationDistances = new Dictionary<long, MapDistance>();
            LatestChatLog = new List<BIChat>();
            SpecialRequestPhotos = new List<byte[]>();

            PricingDetails = new APPPricingDetails();
        }

        /// <summary>
        /// For a mobile booking, geocodes the client's address once, then each of the staff
        /// member's locations in turn, and asks for each location's distance to the address. The
        /// awaits run one after another, so the calls grow with the number of locations. Returns
        /// null when the item is not mobile, has no address, or the address gives no coordinates.
        /// </summary>
        public async Task<MapDistance> GetMobileDistanceByStaff(string googleApiKey)
        {
            MapDistance closestDistance = null;

            if (IsMobile && MobileAddress != null)
            {
                MapCoordinates addrCoord = await MapsHelper.GetCoordinates(MobileAddress, googleApiKey);
                if (addrCoord != null)
                {
                    foreach (BICompanyLocation loc  in Staff.EmployeeLocations)
                    {
                        MapCoordinates empLocCoord = await MapsHelper.GetCoordinates(new APPAddress(loc.Address), googleApiKey);
                        MapDistance distance = await MapsHelper.GetDistanceInMeters(empLocCoord, addrCoord, googleApiKey);
                        // Tags the result with its source location so a request can later send it
                        // as the closest location.
                        distance.FromLocationId = loc.LocationId;
                        // Strict less-than keeps the first location seen when two distances tie. A
                        // distance flagged invalid is not ranked.
                        if (!distance.IsInvalid && (closestDistance == null || distance.DistanceKM < closestDistance.DistanceKM))
                        {
                            closestDistance = distance;
                        }
                    }
                }
            }
            return closestDistance;
        }

        /// <summary>
        /// Joins the calendar day of AppointmentDate with the hours and minutes of TimeFrom and
        /// drops seconds: a TimeFrom of 14:30:45 gives 14:30:00 on that day. TimeSpan.Hours is 0 to
        /// 23, so any whole days in TimeFrom are ignored.
        /// </summary>
        public DateTime FullAppointmentStartDateTime
		{
			get
			{
				DateTime apptDate = new DateTime(AppointmentDate.Year, AppointmentDate.Month, AppointmentDate.Day, TimeFrom.Hours, TimeFrom.Minutes, 0);
				return apptDate;
			}
		}

		/// <summary>
		/// Builds the item from a stored appointment, starting from the parameterless defaults and
		/// then replacing most of them. Client and Staff are new objects holding only an id and a
		/// name.
		/// </summary>
		public APPAppointmentItem(BIAppointment pItem) : this()
        {
			CanReschedule = pItem.CanReschedule;
			CanCancel = pItem.CanCancel;
            CanApprove = pItem.CanApprove;
			ExternalBookableOnly = pItem.ExternalBookableOnly;

			CreatedOn = pItem.CreatedOn;
            AppointmentId = pItem.AppointmentId;
            Status = pItem.Status.StatusId;
            ServiceId = pItem.ServiceId;
            ServiceName = pItem.ServiceName;
            AppointmentDate = pItem.AppointmentDate;
            // A non-blank date string overrides the AppointmentDate value. It is parsed with the
            // invariant culture, and Convert.ToDateTime throws a FormatException if it cannot be
            // read.
            if (!string.IsNullOrWhiteSpace(pItem.AppointmentDateStr))
            {
                AppointmentDate = Convert.ToDateTime(pItem.AppointmentDateStr, System.Globalization.CultureInfo.InvariantCulture);
            }
            TimeFrom = pItem.StartTime;
            TimeTo = pItem.EndTime;

            Equipment = pItem.Equipment;

            ClientId = pItem.CustomerId;
            Client = new BIUser
            {
                UserId = pItem.CustomerId,
                FirstName = pItem.CustomerFirstName,
                LastName = pItem.CustomerLastName,
            };

			Staff = new BIEmployee
			{
				EmployeeId = pItem.EmployeeId,
				FirstName = pItem.EmployeeFirstName,
				LastName = pItem.EmployeeLastName,
			};

            StoreLocation = pItem.Location;
            IsMobile = pItem.IsMobile;
            IsReviewed = pItem.IsReviewed;
            IsLate = pItem.IsLate;
            IsNoShow = pItem.IsNoShow;
            IsDelinquent = pItem.IsDelinquent;

            IsClassAppointment = pItem.IsClassAppointment;
            IsServiceAppointment = pItem.IsServiceAppointment;

            IsConfirmationRequired = pItem.IsConfirmationRequiredForService;

            IsFullPaymentRequired = pItem.IsFullPaymentRequired;

            IsDepositRequired = pItem.DepositRequired;
            DepositAmt = pItem.DepositAmount;
            DepositPaid = pItem.DepositPaid;

            if (pItem.MobileAddress != null)
            {
                MobileAddress = new APPAddress(pItem.MobileAddress);
            }
            CancellationOptions = pItem.CancellationOptions;

            // The full payment's method is taken first; the deposit's is used only when there is
            // no payment transaction.
            if(pItem.PaymentTransaction != null)
			{
				PaymentMethodHash = pItem.PaymentTransaction.PaidWith;
			} else if(pItem.DepositTransaction != null)
			{
				PaymentMethodHash = pItem.DepositTransaction.PaidWith;
			}

			IsPaymentComplete = pItem.Paid;
            SpecialAdminInstructions = pItem.SpecialAdminInstructions;
			PaymentTransaction = pItem.PaymentTransaction;

            AppliedDiscount = pItem.AppliedDiscount;
            if (pItem.AppliedDiscount != null)
            {
                CouponId = pItem.AppliedDiscount.DiscountId;
            }

            PackageId = pItem.PackageId;
            PackagePurchaseId = pItem.PackagePurchaseId;
            AppliedPackageName = pItem.AppliedPackageName;
            AppliedPackageType = pItem.AppliedPackageType;

            // Replaces the empty PricingDetails from the default constructor. The coupon list
            // holds just the applied discount, or is empty, and Discount falls back to 0 without
            // one.
            PricingDetails = new APPPricingDetails
            {
                Paid = pItem.PaidAmount,
                IsPaymentComplete = pItem.Paid,
                PaymentSource = pItem.PaymentTransaction != null ? pItem.PaymentTransaction.PaymentSource : null,
                Price = pItem.Price,
                Deposit = pItem.DepositAmount,
                AvailableCoupons = AppliedDiscount == null ? new List<BIServiceDiscount>() : new List<BIServiceDiscount> { AppliedDiscount },
                AppliedDiscount = AppliedDiscount,
                Discount = AppliedDiscount != null ? AppliedDiscount.DiscountedPriceNoTax : 0,
                PreviousSettings = pItem.PreviousSettings,
                HidePrice = pItem.PriceHidden,
                IsFullPaymentRequired = pItem.IsFullPaymentRequired
            };

            LatestChatLog = pItem.ChatHistory;

            Notes = pItem.Notes;

			// Only the first aftercare form is shown; any others are ignored.
			if(pItem.AfterCare != null && pItem.AfterCare.Count > 0)
            {
                AftercareMessage = pItem.AfterCare[0].FormContent;
                AftercareTitle = pItem.AfterCare[0].FormName;
            }

            SpecialRequestMessage = pItem.SpecialRequest;
            SpecialAdminInstructions = pItem.SpecialAdminInstructions;
            // Starts a fresh list so photos are always decoded from the appointment, never kept
            // from the defaults.
            SpecialRequestPhotos = new List<byte[]>();

            if (pItem.Photos != null)
            {
                foreach (var photoString in pItem.Photos)
                {
                    // Each entry must be valid base64; Convert.FromBase64String throws a
                    // FormatException otherwise, which aborts the whole constructor.
                    SpecialRequestPhotos.Add(Convert.FromBase64String(photoString));    
                }
            }

            PreviousSettings = pItem.PreviousSettings;
            UnreadChatCount = pItem.UnreadChatCount;

            FormDataId = pItem.FormDataId;

            SelectedAddOns = new List<BIAddOn>();
            SelectedAddOns = pItem.PurchasedAddOns;
            // Delinquent add-ons join the purchased ones in one selected list, but only when the
            // purchased list exists.
            if(pItem.DelinquentAddOns != null && SelectedAddOns != null)
            {
                SelectedAddOns.AddRange(pItem.DelinquentAddOns);
            }
            AvailableAddOns = pItem.AvailableAddOns;

            if (pItem.Customer != null)
            {
                NumberOfPaymentMethods = pItem.Customer.NumberOfPaymentMethods;
            }

            // Review fields stay 0 or null unless the appointment is marked reviewed and carries a
            // review.
            if (pItem.IsReviewed && pItem.Review != null)
            {
                ReviewId = pItem.Review.ReviewId;
                ReviewRating = pItem.Review.Rating;
                ReviewComments = pItem.Review.Comments;
            }

            CompanyTaxPercent = pItem.CompanyTaxPercent;

            CartExtPmt = pItem.CartExtPmt;
            CartExtTip = pItem.CartExtTip;
            CartId = pItem.CartId;

            SubStatusDates = new APPApptSubStatusDates(pItem);

            ClassScheduleMasterId = pItem.ClassScheduleMasterId;

            Forms = pItem.Forms.Select(r => { return new APPFormExt(r); }).ToList();

            Qty = pItem.Qty;
        }

        /// <summary>
        /// Builds an unbooked item from a service offering: description, payment rules and a price
        /// sheet, with no date, staff or client yet. Only this constructor keeps the Service
        /// reference that IsPaymentRequiredOverride reads.
        /// </summary>
        public APPAppointmentItem(BIService pItem) : this()
        {
            Service = pItem;
            ServiceName = pItem.ServiceName;
			ServiceId = pItem.ServiceId;
            ShortDescription = pItem.ShortDesc;
            Description = pItem.LongDesc;


            IsFullPaymentRequired = pItem.IsFullPaymentRequired;

            IsDepositRequired = pItem.IsDepositRequired;
            IsPaymentRequired = pItem.IsPaymentRequired;
            IsCreditCardRequired = pItem.IsCreditCardRequired;
            DepositAmt = pItem.DepositValue;
            IsConfirmationRequired = pItem.IsConfirmationRequried;
            CancellationOptions = pItem.CancellationOptions;

			// The coupon list falls back to an empty list, so callers can enumerate it without a
			// null check.
			PricingDetails = new APPPricingDetails
			{
				Price = pItem.Price,
				Deposit = pItem.DepositValue,
				AvailableCoupons = pItem.DiscountCodes != null ? pItem.DiscountCodes : new List<BIServiceDiscount>(),
				HidePrice = pItem.HidePrice,
                IsFullPaymentRequired = pItem.IsFullPaymentRequired
			};
        }

        /// <summary>
        /// Builds an item for one scheduled class session. It does not chain to the parameterless
        /// constructor, so DateTimeAvailabilities, ClosestMobileLocationDistances, LatestChatLog
        /// and SpecialRequestPhotos stay null here, while PricingDetails is set below.
        /// </summary>
        public APPAppointmentItem(BIClass pItem, APPClassSchedule pScheduleItem)
        {
            ServiceId = pItem.ClassId;
            WaitListId = pScheduleItem.WaitingListId;
            ServiceName = pItem.ClassName;

            Staff = new BIEmployee
            {
                EmployeeId = pScheduleItem.StaffId,
                FirstName = pScheduleItem.StaffName,
                Photo = pItem.StaffPhoto,
            };

            StaffPhoto = pItem.StaffPhoto;
            AppointmentDate = pScheduleItem.Date;
            TimeFrom = pScheduleItem.StartTime;
            TimeTo = pScheduleItem.EndTime;
            // Kept as text, unlike Duration, which is worked out from the times.
            LengthMin = pScheduleItem.LengthMin.ToString();

            // Only the id and name are known from the schedule, so this location has no address.
            StoreLocation = new BICompanyLocation
            {
                LocationId = pScheduleItem.LocationId,
                LocationName = pScheduleItem.LocationName
            };

            ShortDescription = pItem.ShortDesc;
            Description = pItem.LongDesc;


            

            IsFullPaymentRequired = pItem.IsFullPaymentRequired;

            IsDepositRequired = pItem.IsDepositRequired;
            IsPaymentRequired = pItem.IsPaymentRequired;
            IsCreditCardRequired = pItem.IsCreditCardRequired;
            DepositAmt = pItem.Deposit;
            CancellationOptions = pItem.CancellationOptions;

            PricingDetails = new APPPricingDetails
            {
                Price = pItem.Price,
                Deposit = pItem.Deposit,
                AvailableCoupons = pItem.DiscountCodes != null ? pItem.DiscountCodes : new List<BIServiceDiscount>(),
                HidePrice = pItem.HidePrice,
                IsFullPaymentRequired = pItem.IsFullPaymentRequired
            };

            ClassScheduleMasterId = pScheduleItem.ClassScheduleMasterId;
            HasSpecialPrice = false;
            // HasSpecialPrice is true only when at least one variable price entry exists; a null
            // object or an empty list leaves it false.
            if (pItem.VariablePrice != null && pItem.VariablePrice.VariablePrices != null && pItem.VariablePrice.VariablePrices.Count > 0)
            {
                HasSpecialPrice = true;
            }
        }

        /// <summary>
        /// Writes a priced quote into the item. It overwrites the PricingDetails figures, and a
        /// missing quote package id becomes RedeemedPackageId 0. It picks the first auto-redeem
        /// package as RedeemablePackage; an earlier value stays when none qualifies. It then sets
        /// the package ids, may move TimeTo and updates the selected add-ons' prices.
        /// </summary>
        public void ApplyQuoteItem(BIQuoteItem pItem)
        {
            QuoteItemId = pItem.ItemId;
            PricingDetails.Price = pItem.ServicePrice;
            PricingDetails.AddedMobilePrice = pItem.DistanceAmount;
            PricingDetails.Discount = pItem.DiscountAmount;
            PricingDetails.Deposit = pItem.DepositValue;
            PricingDetails.TaxesApplied = pItem.TaxAmount;
            PricingDetails.Balance = pItem.Balance;
            PricingDetails.Total = pItem.FinalPrice;
            PricingDetails.SubTotal = pItem.SubTotal;
            PricingDetails.Tip = pItem.Gratuity;
            PricingDetails.AddOnPrice = pItem.AddOnPrice;
            PricingDetails.RedeemedPackageId = pItem.PackageId.GetValueOrDefault();
            PricingDetails.RedeemedAmount = pItem.RedeemedAmount;
            PackagesAvailableIn = pItem.PackagesAvailableIn;
            if (PackagesAvailableIn != null && PackagesAvailableIn.Count > 0)
            {
                var pkg = PackagesAvailableIn.FirstOrDefault(x => { return x.AutoRedeem; });
                if (pkg != null)
                {
                    RedeemablePackage = new APPUserPackages(pkg);
                }
            }

            // Item-level package fields are taken only when both the package id and the purchase
            // id are present.
            if (pItem.PackageId != null)
            {
                if (pItem.PackagePurchaseId != null)
                {
                    PackageId = pItem.PackageId;
                    PackagePurchaseId = pItem.PackagePurchaseId;
                    AppliedPackageName = pItem.AppliedPackageName;
                    AppliedPackageType = pItem.AppliedPackageType;
                }
            }

            // If any add-on was paid by a package, the first such add-on's ids replace the
            // item-level ones, while the name and type still come from the quote item.
            if(pItem.AddOns != null)
            {
                if(pItem.AddOns.Any(r =>
                {
                    return r.PackagePurchaseId != null;
                }))
                {
                    PackageId = pItem.AddOns.Where(r =>
                    {
                        return r.PackagePurchaseId != null;
                    }).First().PackageId;
                    PackagePurchaseId = pItem.AddOns.Where(r =>
                    {
                        return r.PackagePurchaseId != null;
                    }).First().PackagePurchaseId;
                    AppliedPackageName = pItem.AppliedPackageName;
                    AppliedPackageType = pItem.AppliedPackageType;
                }
            }

            // A quote end time moves TimeTo, and so changes the Duration derived from it.
            if (pItem.EndTime != null)
            {
                TimeTo = pItem.EndTime.Value;
            }

            PricingDetails.AdditionalCharges = pItem.AdditionalCharges;
            PricingDetails.ServicePriceMessage = pItem.ServicePriceMessage;
            PricingDetails.SpecialPrice = pItem.SpecialPrice;
            PricingDetails.DisableDiscount = pItem.DisableDiscount;

            //update add on prices
            if (SelectedAddOns != null && SelectedAddOns.Count > 0)
            {
                // Add-ons are matched by AddOnId. Only the first selected add-on with that id gets
                // the new price and variable price; quote add-ons that were not selected are
                // skipped.
                foreach (var quoteAddOn in pItem.AddOns)
                {
                    var addOn = SelectedAddOns.Where(r => { return r.AddOnId == quoteAddOn.AddOnId; }).FirstOrDefault();
                    if (addOn != null)
                    {
                        addOn.Price = quoteAddOn.Price;
                        addOn.VariablePrice = quoteAddOn.VariablePrice;
                    }
                }
            }

        }

        #endregion class members
        /// <summary>
        /// Maps the item into a booking request. ClientId fills both CustomerId and UserId, a
        /// missing location or staff member becomes id 0, and only the calendar day of
        /// AppointmentDate is sent. The closest location and price are added only when
        /// MobileLocationDistance and PricingDetails are set.
        /// </summary>
        public BookAppointmentRequest CreateBookingRequest(long pQuoteHeaderId = 0)
        {
            BookAppointmentRequest bReq = new BookAppointmentRequest();


            bReq.CustomerId = ClientId;

            bReq.AppointmentId = AppointmentId;

            bReq.QuoteHeaderId = pQuoteHeaderId;

            bReq.QuoteItemId = QuoteItemId;

            bReq.LocationId = StoreLocation != null ? StoreLocation.LocationId : 0;
            bReq.UserId = ClientId;
            bReq.ServiceId = ServiceId;

            bReq.EmployeeId = Staff != null ? Staff.EmployeeId : 0;

            bReq.AppointmentDate = AppointmentDate.Date;
            bReq.StartTime = TimeFrom;
            bReq.EndTime = TimeTo;

            bReq.MobileService = IsMobile;

            bReq.MobileAddress = MobileAddress != null ? MobileAddress.ToBIAddress() : null;

            bReq.SpecialRequest = SpecialRequestMessage;
            bReq.DiscountId = CouponId;

            bReq.PackageId = PackageId;
            bReq.PackagePurchaseId = PackagePurchaseId;

            bReq.SelectedSpecificEmployee = SelectedSpecificEmployee;
            if (SelectedAddOns != null)
            {
                bReq.AddOns = SelectedAddOns;
            }

            if (MobileLocationDistance != null)
            {
                bReq.ClosestLocation = MobileLocationDistance.FromLocationId;
            }

            if (PricingDetails != null)
            {
                bReq.Price = PricingDetails.Price;
            }

            bReq.ClassScheduleMasterId = ClassScheduleMasterId;

            return bReq;

        }

        /// <summary>
        /// Carries only the id, the quote id when a quote is given, and the new date and times;
        /// AppointmentDate is sent with its time part, unlike in the booking request.
        /// </summary>
        public UpdateAppointmentStatusRequest CreateRescheduleRequest(BIQuote pQuote)
        {
            UpdateAppointmentStatusRequest rescheduleReq = new UpdateAppointmentStatusRequest();

            rescheduleReq.AppointmentId = AppointmentId;

            if (pQuote != null)
            {
                rescheduleReq.QuoteId = pQuote.QuoteId;
            }

            rescheduleReq.AppointmentDate = AppointmentDate;
            rescheduleReq.StartTime = TimeFrom;
            rescheduleReq.EndTime = TimeTo;

            return rescheduleReq;
        }

		/// <summary>
		/// Builds a pricing request from the current selection. RequestedDate is the combined start
		/// from FullAppointmentStartDateTime, while RequestedTime repeats TimeFrom.
		/// </summary>
		public async Task<QuoteRequest> CreateQuoteRequest(string googleApiKey, long pQuoteHdrId = 0, string pQuoteGuid = "", long? pClientId = null)
		{
			var dt = FullAppointmentStartDateTime;

			QuoteRequest qReq = new QuoteRequest
			{
				QuoteId = pQuoteHdrId,
				QuoteGuid = pQuoteGuid,
				ItemId = QuoteItemId,
				ServiceId = ServiceId,
				IsMobile = IsMobile
			};

			// The cast drops the fraction, so a distance of 12.9 km is sent as 12; the same
			// happens to the padding minutes below.
			qReq.DistanceInKms = MobileLocationDistance != null ? (long)MobileLocationDistance.DistanceKM : 0;

			qReq.LocationId = StoreLocation != null ? StoreLocation.LocationId : 0;

			qReq.EmployeeId = Staff != null ? Staff.EmployeeId : 0;

			// A package, purchase or coupon id of 0 is sent as null, and null stays null, so the
			// request never carries a 0 id in these fields.
			qReq.PackageId = PackageId != 0 ? PackageId : null;
			qReq.PackagePurchaseId = PackagePurchaseId != 0 ? PackagePurchaseId : null;
            qReq.CouponId = CouponId != 0 ? CouponId : null;

			qReq.RequestedDate = dt;
			qReq.RequestedTime = TimeFrom;

			qReq.PaddingInMinutes = MobileLocationDistance != null ? (long)MobileLocationDistance.DurationMin : 0;
			// Sends an empty list rather than null when no add-ons are chosen.
			qReq.AddOns = SelectedAddOns != null ? SelectedAddOns : new List<BIAddOn>();

			if (pClientId.HasValue)
			{
				qReq.CustomerId = pClientId.Value;
			}

			if (MobileLocationDistance != null)
			{
				qReq.ClosestLocationId = MobileLocationDistance.FromLocationId;
			}
			// Qty is set only when it is positive; null, 0 or a negative value leave the request's
			// default.
			if (Qty != null && Qty.Value > 0)
			{
				qReq.Qty = Qty.Value;
			}

			return qReq;
		}

		/// <summary>
		/// True only when ApplyQuoteItem, or another caller, has set a non-empty
		/// PackagesAvailableIn list; null and empty both give false.
		/// </summary>
		public bool IsPackagedServiceRedeemable()
		{
			if (PackagesAvailableIn == null)
			{
				return false;
			}
			if (PackagesAvailableIn.Count == 0)
			{
				return false;
			}
			return true;
		}

        /// <summary>
        /// Takes the server's copy of this appointment: its id only, or every field except the
        /// local photos and add-ons, which the reply does not carry. Returns this item.
        /// </summary>
        public APPAppointmentItem CopyFromReturn(BIAppointment pReturned, bool pCopyOnlyAppointmentId = false)
        {
            // The id-only path leaves every other field, including local edits, as it is.
            if (pCopyOnlyAppointmentId)
            {
                AppointmentId = pReturned.AppointmentId;
                return this;
            }
            // Builds a full item from the reply through the BIAppointment constructor, then copies
            // each public settable, non-indexed property onto this instance. Properties that
            // constructor does not set are copied as their defaults: Service, QuoteItemId,
            // MobileLocationDistance and SelectedSpecificEmployee become null, 0 or false.
            var fresh = new APPAppointmentItem(pReturned);
            foreach (var prop in typeof(APPAppointmentItem).GetProperties().Where(x => x.CanWrite && x.GetIndexParameters().Length == 0
                && x.Name != nameof(SpecialRequestPhotos) && x.Name != nameof(AvailableAddOns) && x.Name != nameof(Duration)))
            {
                // Duration is excluded because its setter rewrites TimeTo from TimeFrom, and the
                // result would depend on the order reflection returns the properties in. Get-only
                // FullAppointmentStartDateTime fails CanWrite and is skipped too.
                prop.SetValue(this, prop.GetValue(fresh));
            }
            return this;
        }
    }


}
