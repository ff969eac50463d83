/*
 * Flat view of a class occurrence seen from the waitlist side. It combines the schedule's time,
 * location, staff, capacity and waitlist counts with the class's name, descriptions, price and
 * length in minutes.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BIClassWaitList : BaseModel
	{
        public BIClassWaitList() 
		{

		}

        public DateTime StartTime { get; set; }
        public DateTime EndTime { get; set; }
        public string LocationName { get; set; }
        public long LocationId { get; set; }
        public string StaffName { get; set; }
        public string StaffFirstName { get; set; }
        public string StaffLastName { get; set; }
        public long StaffId { get; set; }
        public bool IsFull { get; set; }
        public decimal Deposit { get; set; }
        public long NumberOfParticipants { get; set; }
        public bool IsWaitlistAllowed { get; set; }
        public long MaxWaitingList { get; set; }
        public long CurrentWaitingList { get; set; }
        /// <summary>
        /// IsOnWaitList and WaitingListId refer to the current user's entry. MaxWaitingList and
        /// CurrentWaitingList are the totals.
        /// </summary>
        public bool IsOnWaitList { get; set; }
        public long WaitingListId { get; set; }
        public long ClassId { get; set; }
        public string ClassName { get; set; }
        public string ShortDescription { get; set; }
        public string Description { get; set; }
        public decimal Price { get; set; }
        public long LengthMin { get; set; }

        /// <summary>
        /// ClassScheduleMasterId is separate from ClassId and links this row back to a class
        /// schedule master.
        /// </summary>
        public long ClassScheduleMasterId { get; set; }

    }
}
