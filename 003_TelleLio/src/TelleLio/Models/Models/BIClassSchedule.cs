/*
 * One scheduled occurrence of a class. It carries its time window and time zone, location and
 * staff, capacity and deposit, and waitlist settings. It has flags for the current user's booking,
 * waitlist status and conflicts. It also holds the lists of booked participants and waitlisted
 * participants. The capacity values are all plain settable properties: nothing here works out
 * IsFull or SpotsAvailable from NumberOfParticipants, so the code that fills the object must keep
 * them consistent.
 */
using System;
using System.Collections.Generic;
using TelleLio.Models.Enums;
using TelleLio.Models.Converters;
using Newtonsoft.Json;


namespace TelleLio.Models.Models
{
	public class BIClassSchedule : BaseModel
	{
        /// <summary>
        /// Both participant lists start empty, so a class with nobody booked serializes as empty
        /// arrays rather than null.
        /// </summary>
        public BIClassSchedule()
        {
            Participants = new List<BIClassParticipant>();
            WaitingList = new List<BIClassParticipant>();
        }

        public long ClassScheduleMasterId { get; set; }
        public DateTime ClassDateDisplay { get; set; }
        /// <summary>
        /// Unlike the TimeSpan times on availability models, these are full DateTime values.
        /// TimeZone is a separate string.
        /// </summary>
        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string TimeZone { get; set; }
        public string LocationName { get; set; }
        public long LocationId { get; set; }
        public string StaffName { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public DateTime StaffUpdatedOn { get; set; }
        public bool HasPhoto { get; set; }
        public long StaffId { get; set; }
        public bool IsFull { get; set; }
        public long SpotsAvailable { get; set; }
        /// <summary>
        /// Per-request flag for whether the number of spots asked for fits. It is separate from
        /// IsFull and SpotsAvailable.
        /// </summary>
        public bool CanAccomodateRequestedSpots { get; set; }
        public decimal Deposit { get; set; }
        public long NumberOfParticipants { get; set; }
        /// <summary>
        /// IsWaitlistAllowed, MaxWaitingList and CurrentWaitingList describe the waitlist as a
        /// whole. IsOnWaitingList, CanBookFromWaitingList, WaitingListExpiresOn and WaitListId
        /// describe the current user's entry.
        /// </summary>
        public bool IsWaitlistAllowed { get; set; }
        public long MaxWaitingList { get; set; }
        public long CurrentWaitingList { get; set; }
        public bool IsOnWaitingList { get; set; }
        public bool CanBookFromWaitingList { get; set; }
        public DateTime? WaitingListExpiresOn { get; set; }
        public long WaitListId { get; set; }
        public bool IsBooked { get; set; }
        public List<BIClassParticipant> Participants { get; set; }
        public List<BIClassParticipant> WaitingList { get; set; }
        public bool IsComplete { get; set; }
        public bool IsCancelled { get; set; }
        public bool ConflictsWithUserAppointment { get; set; }
    }
}
