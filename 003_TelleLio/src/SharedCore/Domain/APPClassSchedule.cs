/*
 * Holds one class occurrence for the app, built from server class data and stored locally through
 * SQLite, with Id as its primary key. Three constructors cover three sources: a class definition
 * alone, a class plus one scheduled session, and a waiting-list entry. Each copies a different
 * subset of fields and leaves the rest at their defaults. Equality and hashing use ClassId alone,
 * so hash-based collections treat schedules of the same class as one item.
 */
using System;
using TelleLio.Models.Models;
using SQLite;
using SharedCore.Enums;
using BookItCore.AppLocalization;
using SQLiteNetExtensions.Attributes;

namespace SharedCore.Domain
{
	public class APPClassSchedule
	{
		[PrimaryKey]
		public Guid Id { get; set; }
		public long ClassId { get; set; }
		public long CompanyId { get; set; }

		public long LocationId { get; set; }
		public string LocationName { get; set; }
		public DateTime Date { get; set; }
		public string ClassName { get; set; }

		public long StaffId { get; set; }
		public string StaffName { get; set; }

		public TimeSpan StartTime { get; set; }
		public TimeSpan EndTime { get; set; }
		public long LengthMin { get; set; }

		public string ShortDescription { get; set; }
		public string Description { get; set; }

		public decimal Price { get; set; }

		public bool IsBooked { get; set; }
		public bool IsFull { get; set; }
		public long SpotsAvailable { get; set; }
		public bool CanAccomodateRequestedSpots { get; set; }
		public bool IsWaitlistAllowed { get; set; }
		public bool IsOnWaitlist { get; set; }
		public bool CanBookFromWaitingList { get; set; }
		public long WaitingListId { get; set; }
		public long CurrentWaitingList { get; set; }
		public long NumberOfParticipants { get; set; }
		public long MaxParticipants { get; set; }
		public long MaxWaitingList { get; set; }
		public bool IsCancelled { get; set; }
		public bool IsComplete { get; set; }
		public bool ConflictsWithUserAppointment { get; set; }
		public long ClassScheduleMasterId { get; set; }

		/// <summary>
		/// Gives the strings empty values instead of null and dates the entry to the current
		/// moment; the booking flags and StaffId stay at their defaults.
		/// </summary>
		public APPClassSchedule()
		{
			ClassId = 0;
			LocationId = 0;
			Date = DateTime.Now;
			ClassName = "";
			ShortDescription = "";
			Description = "";
			Price = 0;
			LengthMin = 0;
		}

		/// <summary>
		/// Only class-level data is known here, so Date is the current time and StartTime, EndTime
		/// and all booking state keep their defaults.
		/// </summary>
		public APPClassSchedule(BIClass pRet)
		{
			ClassId = pRet.ClassId;
			LocationId = pRet.LocationId;
			Date = DateTime.Now;
			ClassName = pRet.ClassName;
			ShortDescription = pRet.ShortDesc;
			Description = pRet.LongDesc;
			Price = pRet.Price;
			LengthMin = pRet.LengthMin;
			MaxParticipants = pRet.MaxParticipants;
			StaffName = pRet.StaffName;
			IsWaitlistAllowed = pRet.IsWaitlistAvailable;
		}

		/// <summary>
		/// Class-level text, price, length and capacity come from pRet, while location, staff, time
		/// and booking state come from the session.
		/// </summary>
		public APPClassSchedule(BIClass pRet, BIClassSchedule pSchedule)
		{
			ClassId = pRet.ClassId;
			LocationId = pSchedule.LocationId;
			LocationName = pSchedule.LocationName;
			Date = pSchedule.StartTime;
			StartTime = pSchedule.StartTime.TimeOfDay;
			// End time is start plus the class length, e.g. a 09:30 start with LengthMin 45 gives
			// 10:15; TimeOfDay wraps at midnight, so 23:30 plus 60 minutes gives 00:30.
			EndTime = pSchedule.StartTime.AddMinutes(pRet.LengthMin).TimeOfDay;
			ClassName = pRet.ClassName;
			ShortDescription = pRet.ShortDesc;
			Description = pRet.LongDesc;
			Price = pRet.Price;
			LengthMin = pRet.LengthMin;
			StaffName = pSchedule.StaffName;
			StaffId = pSchedule.StaffId;
			IsFull = pSchedule.IsFull;
			SpotsAvailable = pSchedule.SpotsAvailable;
			CanAccomodateRequestedSpots = pSchedule.CanAccomodateRequestedSpots;
			IsWaitlistAllowed = pSchedule.IsWaitlistAllowed;
			IsOnWaitlist = pSchedule.IsOnWaitingList;
			WaitingListId = pSchedule.WaitListId;
			MaxParticipants = pRet.MaxParticipants;
			NumberOfParticipants = pSchedule.NumberOfParticipants;
			MaxWaitingList = pSchedule.MaxWaitingList;
			IsBooked = pSchedule.IsBooked;
			CanBookFromWaitingList = pSchedule.CanBookFromWaitingList;
			IsCancelled = pSchedule.IsCancelled;
			IsComplete = pSchedule.IsComplete;
			ConflictsWithUserAppointment = pSchedule.ConflictsWithUserAppointment;
			ClassScheduleMasterId = pSchedule.ClassScheduleMasterId;
		}

		/// <summary>
		/// Times come straight from the waiting-list entry rather than being computed from
		/// LengthMin, and the capacity and booking flags other than IsOnWaitlist are not filled.
		/// </summary>
		public APPClassSchedule(BIClassWaitList pRet)
		{
			ClassId = pRet.ClassId;
			LocationId = pRet.LocationId;
			LocationName = pRet.LocationName;
			Date = pRet.StartTime;
			StartTime = pRet.StartTime.TimeOfDay;
			EndTime = pRet.EndTime.TimeOfDay;
			ClassName = pRet.ClassName;
			ShortDescription = pRet.ShortDescription;
			Description = pRet.Description;
			Price = pRet.Price;
			LengthMin = pRet.LengthMin;
			StaffName = pRet.StaffName;
			StaffId = pRet.StaffId;
			IsOnWaitlist = pRet.IsOnWaitList;
			WaitingListId = pRet.WaitingListId;
		}

		public override int GetHashCode()
		{
			return this.ClassId.GetHashCode();
		}
		/// <summary>
		/// Matches GetHashCode: any APPClassSchedule with the same ClassId is equal, whatever its
		/// Date or session.
		/// </summary>
		public override bool Equals(Object obj)
		{
			if (!(obj is APPClassSchedule))
				return false;

			return ClassId.Equals(((APPClassSchedule)obj).ClassId);
		}
	}
}
