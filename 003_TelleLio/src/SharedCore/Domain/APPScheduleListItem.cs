/*
 * Flattens several kinds of calendar entries into one row shape that a schedule list can bind to.
 * These entries are appointments from the API, the cache or calendar sync, in-app consultations,
 * class waiting-list entries and availability blocks. Each constructor maps one source type, and
 * Type tells which kind of row it is. For consultations, waiting lists and blocks, AppointmentId
 * holds that source's own id. Derived read-only properties format names and test AppointmentStatus
 * against eAppointmentStatus values. Cached-source constructors take optional user, service and
 * location lookups that, when supplied, override the ids and names carried on the cached row.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using BookItCore;
using Newtonsoft.Json;
using SharedCore.Enums;

namespace SharedCore.Domain
{
    /// <summary>
    /// Only the constructors and the setters assign fields; the computed properties recalculate
    /// from them on every read.
    /// </summary>
    public class APPScheduleListItem
    {
        public ScheduleItemType Type { get; set; }
        public long AppointmentId { get; set; }
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }

        public long? AppointmentStatus { get; set; }

        public DateTime CreatedOn { get; set; }
        public long LocationId { get; set; }
        public string LocationName { get; set; }
        public bool IsMobile { get; set; }
        public APPAddress MobileAddress { get; set; }

        public string Details { get; set; }

        public DateTime AppointmentDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        public string TimeZone { get; set; }
        public decimal Price { get; set; }
        public decimal Balance { get; set; }
        public bool IsPaid { get; set; }

        public long EmployeeId { get; set; }
        public byte[] EmployeePhoto { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }

        /// <summary>
        /// Shortens the last name to an initial, so "Jane" and "Doe" give "Jane D.". A missing last
        /// name returns the first name alone.
        /// </summary>
        public string EmployeeName
        {
            get
            {
                string _lName = EmployeeFirstName;
                if (!string.IsNullOrEmpty(EmployeeLastName))
                {
                    _lName = _lName + " " + (EmployeeLastName.Length > 1 ? EmployeeLastName.Substring(0, 1) + "." : "");
                }
                return _lName; 
            }
        }

        public long ClientId { get; set; }

        /// <summary>
        /// Joins the first and last names with a space, so "Ann" and "Lee" give "Ann Lee". A blank
        /// or whitespace last name returns only the first name.
        /// </summary>
        public string ClientName
        {
            get
            {
                string _n = ClientFirstName;
                if (!string.IsNullOrWhiteSpace(ClientLastName))
                {
                    _n = ClientFirstName + " " + ClientLastName; 
                }
                return _n;
            }
        }

        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public byte[] ClientPhoto { get; set; }
        public string ClientEmail { get; set; }
        public string ClientPhone { get; set; }

        public string SpecialRequests { get; set; }

        public bool IsReviewed { get; set; }

        public bool IsServiceAppointment { get; set; }
        public bool IsClassAppointment { get; set; }
        public bool IsFollowUp { get; set; }
        public bool IsRecurring { get; set; }

        public long MaxParticipants { get; set; }
        public long NumberOfParticipants { get; set; }
        public long UnreadChatCount { get; set; }

        public string ColorHex { get; set; }
        public string LocalCalendarIdentifier { get; set; }
        public bool IsDelinquent { get; set; }

        #region from cart
        public decimal CartExtPmt { get; set; }
        public decimal CartExtTip { get; set; }
        public long CartId { get; set; }
        #endregion

        public APPApptSubStatusDates SubStatusDates { get; set; }
        public bool CustomerHasPhoto { get; set; }
        public DateTime? CustomerLastChangedOn { get; set; }
        public bool EmployeeHasPhoto { get; set; }
        public DateTime? EmployeeLastChangedOn { get; set; }
        public long ClassScheduleMasterId { get; set; }
        public int? Qty { get; set; }
        public int? BlockType { get; set; }

        /// <summary>
        /// Each status property below returns false when AppointmentStatus is null, so an item with
        /// no status is never confirmed, active, pending or completed.
        /// </summary>
        public bool IsConfirmed
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.Confirmed)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        /// <summary>
        /// Counts confirmed, pending and both awaiting-approval states as active. Completed and any
        /// other value return false.
        /// </summary>
        public bool IsActive
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.Confirmed ||
                       AppointmentStatus == (long)eAppointmentStatus.Pending ||
                       AppointmentStatus == (long)eAppointmentStatus.AwaitingClientApproval ||
                       AppointmentStatus == (long)eAppointmentStatus.AwaitingAdminApproval)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        public bool IsAwaitingClientApproval
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.AwaitingClientApproval)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        public bool IsAwaitingAdminApproval
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.AwaitingAdminApproval)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        public bool IsPending
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.Pending)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        public bool IsCompleted
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.Completed)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }

        /// <summary>
        /// Tests the same single value as IsAwaitingClientApproval, so the two properties always
        /// return the same result.
        /// </summary>
        public bool IsNotApproved
        {
            get
            {
                bool _b = false;
                if (AppointmentStatus.HasValue)
                {
                    if (AppointmentStatus == (long)eAppointmentStatus.AwaitingClientApproval)
                    {
                        _b = true;
                    }
                }
                return _b;
            }
        }


        public APPScheduleListItem() { }

        /// <summary>
        /// Maps a calendar-sync record; Type is not assigned and keeps its default.
        /// </summary>
        public APPScheduleListItem(BICalSyncAppointment pRet)
        {
            AppointmentId = pRet.AppointmentId;
            AppointmentStatus = pRet.StatusId;
            AppointmentDate = pRet.AppointmentDate;
            StartTime = pRet.StartTime;
            EndTime = pRet.EndTime;

            ClientId = pRet.CustomerId;
            ClientFirstName = pRet.CustomerFirstName;
            ClientLastName = pRet.CustomerLastName;
            ClientPhone = pRet.CustomerPhone;
            ClientEmail = pRet.CustomerEmail;

            EmployeeId = pRet.EmployeeId;
            // The employee names are copied only when a first name is present, so a null first
            // name leaves both name fields null.
            if (pRet.EmployeeFirstName != null)
            {
                EmployeeFirstName = pRet.EmployeeFirstName;
                EmployeeLastName = pRet.EmployeeLastName;
            }

            LocationId = pRet.LocationId;
            LocationName = pRet.LocationName;
            TimeZone = pRet.LocationTimeZone;

            SpecialRequests = pRet.SpecialRequests;

            ServiceName = pRet.ServiceName;

            Qty = pRet.Qty;
        }

        /// <summary>
        /// Maps a full API appointment. The caller picks the row Type, because the same source can
        /// appear under different list types.
        /// </summary>
        public APPScheduleListItem(BIAppointment pRet, ScheduleItemType pType)
        {
            CreatedOn = pRet.CreatedOn;
            AppointmentId = pRet.AppointmentId;
            ServiceName = pRet.ServiceName;
            ServiceId = pRet.ServiceId;
            Details = pRet.Details;
            IsPaid = pRet.Paid;
            Price = pRet.Price;
            Balance = pRet.Balance;
            ColorHex = pRet.Colour;
            // A null Status leaves AppointmentStatus null, which makes every status property
            // return false.
            if (pRet.Status != null)
            {
                AppointmentStatus = pRet.Status.StatusId;
            }
            AppointmentDate = pRet.AppointmentDate;
            // A non-blank date string overrides AppointmentDate and is parsed with the invariant
            // culture, as in the sub-status dates.
            if (!String.IsNullOrWhiteSpace(pRet.AppointmentDateStr))
            {
                AppointmentDate = Convert.ToDateTime(pRet.AppointmentDateStr, CultureInfo.InvariantCulture);
            }
            StartTime = pRet.StartTime;
            EndTime = pRet.EndTime;
            EmployeeId = pRet.EmployeeId;
            EmployeeFirstName = pRet.EmployeeFirstName;
            EmployeeLastName = pRet.EmployeeLastName;
            IsDelinquent = pRet.IsDelinquent;
            IsReviewed = pRet.IsReviewed;
            IsRecurring = pRet.IsRecurring;
            IsFollowUp = pRet.IsFollowUp;
            IsClassAppointment = pRet.IsClassAppointment;
            IsServiceAppointment = pRet.IsServiceAppointment;
            NumberOfParticipants = pRet.NumberOfParticipants;
            MaxParticipants = pRet.MaxParticipants;
            // A location id of 0 or less leaves LocationId at 0 and LocationName null.
            if (pRet.LocationId > 0)
            {
                LocationId = pRet.LocationId;
                LocationName = pRet.LocationName;
            }
            // For mobile appointments, the formatted address replaces the location name, so the
            // list shows where the visit takes place.
            if (pRet.IsMobile && pRet.MobileAddress != null)
            {
                LocationName = new APPAddress(pRet.MobileAddress).ToString();
            }
            IsMobile = pRet.IsMobile;
            // The address object is kept whenever one is present, even if the appointment is not
            // mobile.
            if (pRet.MobileAddress != null)
            {
                MobileAddress = new APPAddress(pRet.MobileAddress);
            }
            ClientId = pRet.CustomerId;
            ClientFirstName = pRet.CustomerFirstName;
            ClientLastName = pRet.CustomerLastName;
            Type = pType;
            UnreadChatCount = pRet.UnreadChatCount;
            CartExtPmt = pRet.CartExtPmt;
            CartExtTip = pRet.CartExtTip;
            CartId = pRet.CartId;
            // The sub-status dates come from the same appointment, so they share its id, status
            // and date.
            SubStatusDates = new APPApptSubStatusDates(pRet);
            CustomerHasPhoto = pRet.CustomerHasPhoto;
            CustomerLastChangedOn = pRet.CustomerLastChangedOn;
            EmployeeHasPhoto = pRet.EmployeeHasPhoto;
            EmployeeLastChangedOn = pRet.EmployeeLastChangedOn;
            ClassScheduleMasterId = pRet.ClassScheduleMasterId;
            Qty = pRet.Qty;
        }

        /// <summary>
        /// Maps a slim cached appointment. Each optional lookup that is not null overrides the
        /// matching ids and names from the cached row; a null lookup leaves those fields as the row
        /// set them.
        /// </summary>
        public APPScheduleListItem(BICachedAppointment pRet, BICachedAppointmentUser pEmployee = null, BICachedAppointmentUser pCustomer = null, BICachedAppointmentService pService = null, BICachedAppointmentLocation pLocation = null)
        {
            AppointmentId = pRet.AppointmentId;
            ServiceId = pRet.ServiceId;
            IsPaid = pRet.Paid;
            Price = pRet.Price;
            Balance = pRet.Balance;
            AppointmentStatus = pRet.StatusId;
            AppointmentDate = pRet.AppointmentDate;
            if (!string.IsNullOrWhiteSpace(pRet.AppointmentDateStr))
            {
                AppointmentDate = Convert.ToDateTime(pRet.AppointmentDateStr, CultureInfo.InvariantCulture);
            }
            StartTime = pRet.StartTime;
            EndTime = pRet.EndTime;
            // Nullable ids and flags default to 0 or false when the cache has no value.
            EmployeeId = pRet.EmployeeId.GetValueOrDefault();
            IsDelinquent = pRet.IsDelinquent.GetValueOrDefault();
            IsClassAppointment = pRet.IsClassAppointment;
            // In the cache a row is one or the other, so service is simply the opposite of class.
            IsServiceAppointment = !pRet.IsClassAppointment;
            NumberOfParticipants = pRet.NumberOfParticipants;
            MaxParticipants = pRet.MaxParticipants;
            LocationId = pRet.LocationId.GetValueOrDefault();
            // Mobile rows show the stored address text as their location; others get an empty name
            // until a location lookup fills it.
            LocationName = pRet.IsMobile ? pRet.MobileAddress : "";
            IsMobile = pRet.IsMobile;
            ClientId = pRet.CustomerId;
            Type = ScheduleItemType.Appointment;
            SubStatusDates = new APPApptSubStatusDates(pRet);

            if (pEmployee != null)
            {
                EmployeeId = pEmployee.Id;
                EmployeeFirstName = pEmployee.FirstName;
                EmployeeLastName = pEmployee.LastName;
                EmployeeLastChangedOn = pEmployee.LastChangedOn;
                EmployeeHasPhoto = pEmployee.HasPhoto;
            }
            if (pCustomer != null)
            {
                ClientId = pCustomer.Id;
                ClientFirstName = pCustomer.FirstName;
                ClientLastName = pCustomer.LastName;
                CustomerLastChangedOn = pCustomer.LastChangedOn;
                CustomerHasPhoto = pCustomer.HasPhoto;
            }
            if(pService != null)
            {
                ServiceId = pService.ServiceId;
                ServiceName = pService.ServiceName;
                // The colour is taken only when it is non-empty, so a blank service colour leaves
                // ColorHex unchanged.
                if(pService.Colour != null && !string.IsNullOrEmpty(pService.Colour))
                {
                    ColorHex = pService.Colour;
                }
            }
            // The location lookup applies only to non-mobile rows, so a mobile row keeps the
            // address text set above.
            if(!IsMobile && pLocation!=null)
            {
                LocationId = pLocation.LocationId.GetValueOrDefault();
                LocationName = pLocation.LocationName;
            }
            ClassScheduleMasterId = pRet.ClassScheduleMasterId.GetValueOrDefault();
            Qty = pRet.Qty;
        }

        /// <summary>
        /// Maps an app-side appointment model. PricingDetails is read without a null check, so it
        /// must be set.
        /// </summary>
        public APPScheduleListItem(APPAppointmentItem pRet, ScheduleItemType pType)
        {
            CreatedOn = pRet.CreatedOn;
            AppointmentId = pRet.AppointmentId;
            ServiceName = pRet.ServiceName;
            ServiceId = pRet.ServiceId;
            Details = "";
            // Price and Balance come from the pricing details, and IsPaid comes from the item's
            // own payment-complete flag.
            Price = pRet.PricingDetails.Price;
            Balance = pRet.PricingDetails.Balance;
            IsPaid = pRet.IsPaymentComplete;
            AppointmentStatus = pRet.Status;
            AppointmentDate = pRet.AppointmentDate;
            StartTime = pRet.TimeFrom;
            EndTime = pRet.TimeTo;
            if (pRet.Staff != null)
            {
                EmployeeId = pRet.Staff.EmployeeId;
            }
            // A store location wins: the row is forced non-mobile and gets the store's id and
            // name. Otherwise the item's mobile flag and address are used, and LocationName stays
            // null.
            if (pRet.StoreLocation != null)
            {
                IsMobile = false;
                LocationId = pRet.StoreLocation.LocationId;
                LocationName = pRet.StoreLocation.LocationName;
            }
            else
            {
                IsMobile = pRet.IsMobile;
                if(pRet.MobileAddress != null)
                {
                    MobileAddress = pRet.MobileAddress;
                }
            }
            IsDelinquent = pRet.IsDelinquent;
            if (pRet.Staff != null)
            {
                EmployeeFirstName = pRet.Staff.FirstName;
                EmployeeLastName = pRet.Staff.LastName;
            }
            ClientId = pRet.ClientId;
            if (pRet.Client != null)
            {
                ClientFirstName = pRet.Client.FirstName;
                ClientLastName = pRet.Client.LastName;
            }
            IsReviewed = pRet.IsReviewed;
            Type = pType;
            UnreadChatCount = pRet.UnreadChatCount;
            ClassScheduleMasterId = pRet.ClassScheduleMasterId;
            Qty = pRet.Qty;
        }

        /// <summary>
        /// Maps an in-app consultation into a row of type AppConsultation; AppointmentId holds the
        /// consultation id.
        /// </summary>
        public APPScheduleListItem(BIServiceConsultation pRet)
        {
            AppointmentId = pRet.ServiceConsultationId;
            CreatedOn = pRet.CreatedOn;
            AppointmentStatus = pRet.Status;
            // An edited consultation shows both services, as in "In-App Consultation: Cut changed
            // to Colour", and its status is stored as the consultation's Edited value.
            if (pRet.Status == ConsultationStatus.Edited)
            {
                ServiceName = String.Format("In-App Consultation: {0} changed to {1}", pRet.Service.ServiceName, pRet.SuggestedService.ServiceName);
                AppointmentStatus = (long)ConsultationStatus.Edited;
            }
            else
            {
                ServiceName = String.Format("In-App Consultation: {0}", pRet.Service.ServiceName);
            }
            // The suggested service, when present, supplies the id, so the row points at the
            // service the consultation moved to.
            if (pRet.SuggestedService != null)
            {
                ServiceId = pRet.SuggestedService.ServiceId;
            }
            else
            {
                ServiceId = pRet.Service.ServiceId;
            }
            LocationId = pRet.Location.LocationId;
            Type = ScheduleItemType.AppConsultation;
            if (pRet.Customer != null)
            {
                ClientId = pRet.Customer.UserId;
                ClientFirstName = pRet.Customer.FirstName;
                ClientLastName = pRet.Customer.LastName;
            }
            if (pRet.SelectedEmployee != null)
            {
                EmployeeId = pRet.SelectedEmployee.EmployeeId;
                EmployeeFirstName = pRet.SelectedEmployee.FirstName;
                EmployeeLastName = pRet.SelectedEmployee.LastName;
            }
            UnreadChatCount = pRet.UnreadChatCount;
        }        
        
        /// <summary>
        /// Cached version of the consultation mapping. Optional lookups supply names and override
        /// ids, and ServiceName stays empty when no service lookup is given.
        /// </summary>
        public APPScheduleListItem(BICachedAppointmentConsultation pRet, BICachedAppointmentUser pEmployee = null, BICachedAppointmentUser pCustomer=null, BICachedAppointmentService pService = null, BICachedAppointmentService pAlternateService = null, BICachedAppointmentLocation pLocation=null)
        {
            Type = ScheduleItemType.AppConsultation;
            AppointmentId = pRet.ServiceConsultationId;
            AppointmentStatus = pRet.StatusId;
            ClientId = pRet.CustomerId;

            EmployeeId = pRet.SelectedEmployeeId;
            CreatedOn = pRet.CreatedOn;
            // A suggested id that is null or 0 falls back to the original ServiceId.
            if(pRet.SuggestedServiceId.HasValue && pRet.SuggestedServiceId > 0 )
            {
                ServiceId = pRet.SuggestedServiceId.Value;
            }
            else
            {
                ServiceId = pRet.ServiceId;
            }
            ServiceName = "";
            // The "changed to" wording needs both service lookups. With only pService, the
            // single-service text is used even for an edited consultation.
            if (pRet.StatusId == ConsultationStatus.Edited && pService != null && pAlternateService != null)
            {
                ServiceName = String.Format("In-App Consultation: {0} changed to {1}", pService.ServiceName, pAlternateService.ServiceName);
                AppointmentStatus = (long)ConsultationStatus.Edited;
            }else if(pService!=null)
            {
                ServiceName = String.Format("In-App Consultation: {0}", pService.ServiceName);
            }
            if(pLocation != null)
            {
                LocationId = pLocation.LocationId.GetValueOrDefault();
                LocationName = pLocation.LocationName;
            }

            if (pEmployee != null)
            {
                EmployeeId = pEmployee.Id;
                EmployeeFirstName = pEmployee.FirstName;
                EmployeeLastName = pEmployee.LastName;
                EmployeeLastChangedOn = pEmployee.LastChangedOn;
                EmployeeHasPhoto = pEmployee.HasPhoto;
            }
            if (pCustomer != null)
            {
                ClientId = pCustomer.Id;
                ClientFirstName = pCustomer.FirstName;
                ClientLastName = pCustomer.LastName;
                CustomerLastChangedOn = pCustomer.LastChangedOn;
                CustomerHasPhoto = pCustomer.HasPhoto;
            }
        }

        /// <summary>
        /// Maps a class waiting-list entry; AppointmentId holds the waiting-list id and the status
        /// is 0.
        /// </summary>
        public APPScheduleListItem(BIClassWaitList pRet)
        {
            AppointmentId = pRet.WaitingListId;
            ServiceName = pRet.ClassName;
            ServiceId = pRet.ClassId;
            Details = "";
            Price = pRet.Price;
            AppointmentStatus = 0;
            // AppointmentDate keeps the full start DateTime, including its time, while StartTime
            // and EndTime take only the time of day. A start of 09:30 gives a StartTime of
            // 09:30:00.
            AppointmentDate = pRet.StartTime;
            StartTime = pRet.StartTime.TimeOfDay;
            EndTime = pRet.EndTime.TimeOfDay;
            EmployeeId = pRet.StaffId;
            EmployeeFirstName = pRet.StaffFirstName;
            EmployeeLastName = pRet.StaffLastName;
            LocationId = pRet.LocationId;
            LocationName = pRet.LocationName;
            ClassScheduleMasterId = pRet.ClassScheduleMasterId;
            Type = ScheduleItemType.WaitingList;
        }

        /// <summary>
        /// Builds a bare row of type Other for a class date, with AppointmentId 0 and only the date
        /// and schedule id set.
        /// </summary>
        public APPScheduleListItem(APPClassSchedule pRet)
        {
            AppointmentId = 0;
            AppointmentDate = pRet.Date;
            ClassScheduleMasterId = pRet.ClassScheduleMasterId;
            Type = ScheduleItemType.Other;
        }

        /// <summary>
        /// Maps a blocked period of availability; AppointmentId holds the block id, and the block's
        /// description becomes Details.
        /// </summary>
        public APPScheduleListItem(BIAvailabilityBlock pItem)
        {
            AppointmentId = pItem.BlockId;
            AppointmentStatus = 0;
            AppointmentDate = pItem.Date;
            StartTime = pItem.StartTime;
            EndTime = pItem.EndTime;
            LocationId = pItem.LocationId;
            EmployeeId = pItem.EmployeeId;
            Details = pItem.Description;
            Type = ScheduleItemType.Blocked;
            // The block's enum is stored as its integer value.
            BlockType = (int)pItem.BlockType;
        }

        /// <summary>
        /// Overwrites the row's fields with a class schedule's waiting-list data and sets Type to
        /// WaitingList. Fields this method does not touch keep their earlier values.
        /// </summary>
        public void SetWaitingListItemFor(APPClassSchedule pRet)
        {
            AppointmentId = pRet.WaitingListId;
            ServiceName = pRet.ClassName;
            ServiceId = pRet.ClassId;
            Details = "";
            Price = pRet.Price;
            AppointmentStatus = 0;
            AppointmentDate = pRet.Date;
            StartTime = pRet.StartTime;
            EndTime = pRet.EndTime;
            EmployeeId = pRet.StaffId;
            // The whole staff name goes into EmployeeFirstName while EmployeeLastName is not
            // changed, so EmployeeName shows the name as given plus any earlier last name.
            EmployeeFirstName = pRet.StaffName;
            LocationId = pRet.LocationId;
            LocationName = pRet.LocationName;
            ClassScheduleMasterId = pRet.ClassScheduleMasterId;
            Type = ScheduleItemType.WaitingList;
        }

    }
}
