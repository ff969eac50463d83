/*
 * Snapshot of an appointment's earlier values: location, service, employee, date and time window,
 * price, points, mobile address and discount. It is stamped with who changed it, when, and what
 * changed. Each instance records one change.
 */
using TelleLio.Models.Converters;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Newtonsoft.Json;
using System;

namespace TelleLio.Models.Models
{
    public class BIAppointmentPrevValues
    {
        /// <summary>
        /// Location, Employee and MobileAddress start as empty objects, so nested property access
        /// does not hit null. ChangedBy is not created here and stays null until it is assigned.
        /// </summary>
        public BIAppointmentPrevValues()
        {
            Location = new BICompanyLocation();
            Employee = new BIEmployee();
            MobileAddress = new BIAddress();
        }
        public long LocationId { get; set; }
        public BICompanyLocation Location { get; set; }
        public long ServiceId { get; set; }
        public string ServiceName { get; set; }
        public long EmployeeId { get; set; }
        public string EmployeeName { get; set; }
        public BIEmployee Employee { get; set; }
        public DateTime AppointmentDate { get; set; }
        /// <summary>
        /// StartTime and EndTime are times of day without a date. They go through
        /// TimeSpanJsonConverter when serialized with Newtonsoft.Json.
        /// </summary>
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan StartTime { get; set; }
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan EndTime { get; set; }
        public long PointsAwarded { get; set; }
        public decimal Price { get; set; }
        public bool IsMobile { get; set; }
        public BIAddress MobileAddress { get; set; }
        public long? DiscountId { get; set; }
        public BIUser ChangedBy { get; set; }
        public DateTime ChangedOn { get; set; }
        /// <summary>
        /// WhatChanged and WhatChangedInt are separate auto-properties. Nothing here keeps them in
        /// step, so whoever fills one must set the other if both are read.
        /// </summary>
        public AppointmentChanges WhatChanged { get; set; }
        public long WhatChangedInt { get; set; }
    }
}
