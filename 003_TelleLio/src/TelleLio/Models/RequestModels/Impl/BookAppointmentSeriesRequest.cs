/*
 * Request to book a recurring series of appointments for a customer, service and employee. It can
 * also carry a location, mobile address, add-ons, quantity and package details. The signature
 * covers only the base entries, and validation adds nothing beyond CoreRequestModel's user name
 * and password checks.
 */
using System;
using System.Collections.Generic;
using System.Resources;
using TelleLio.Models.Models;

namespace TelleLio.Models.RequestModels.Impl
{
    public class BookAppointmentSeriesRequest : CoreRequestModel
    {
        public long CustomerId { get; set; }

        public long ServiceId { get; set; }

        public long EmployeeId { get; set; }

        /// <summary>
        /// LocationId and ClosestLocationId are nullable, so an absent value stays null rather than
        /// 0.
        /// </summary>
        public long? LocationId { get; set; }

        public long? ClosestLocationId { get; set; }

        public long PaddingInMinutes { get; set; }

        public long DistanceInKms { get; set; }

        public bool IsMobile { get; set; }

        public BIAddress MobileAddress { get; set; }

        public List<BIAddOn> AddOns { get; set; }

        public int? Qty { get; set; }

        public bool AdminOverride { get; set; }

        // Series props
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public TimeSpan StartTime { get; set; }
        public TimeSpan EndTime { get; set; }
        /// <summary>
        /// RecurrenceTimeInt and RecurrenceTimeFrame are plain values; nothing here checks them or
        /// the date and time ranges.
        /// </summary>
        public int RecurrenceTimeInt { get; set; }
        public string RecurrenceTimeFrame { get; set; }

        // Package
        public long? PackageId { get; set; }
        public long? PackagePurchaseId { get; set; }
        public decimal? Price { get; set; }
        public List<BIAppointmentSeries> Appointments { get; set; }

        public BookAppointmentSeriesRequest()
        {
            // Both lists start empty, so callers can add items without a null check.
            AddOns = new List<BIAddOn>();
            Appointments = new List<BIAppointmentSeries>();
	    }

        public override void BuildSigningString(string pApiKey)
        {

            Dictionary<string, string> values = base.GetDictionary();

            GenerateSigningString(pApiKey, values);
        }

        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;

            return returnValue;
        }
    }
}
