/*
 * Holds one appointment review as a sqlite-net row keyed by ReviewId. It is built from a
 * BIAppointmentReview together with the local auth object, and its equality and hashing both rest
 * on ReviewId.
 */
using System;
using SQLite;
using TelleLio.Models.Models;

namespace SharedCore.Domain
{
	public class APPReviewItem
	{
		[PrimaryKey]
		public long ReviewId{ get; set; }

		public long CompanyId { get; set; }

		public decimal Rating { get; set; }

		public string CreatedBy { get; set; }

        public DateTime CreatedOn { get; set; }

		public long AppointmentId { get; set; }

		public long ServiceId { get; set; }

        public string ServiceName { get; set; }

		public string EmployeeName { get; set; }

		public string LocationName { get; set; }

		public string Comments { get; set; }

		public APPReviewItem() { }

		/// <summary>
		/// CompanyId is taken from pAuth rather than from the review, so each row carries the
		/// company of the auth object passed in. The service id and name are read through
		/// pItem.Service, which must therefore be set.
		/// </summary>
		public APPReviewItem(BIAppointmentReview pItem, SharedCore.AuthServices.LocalAuth pAuth)
		{
			this.CompanyId = pAuth.CompanyId;
			this.ReviewId = pItem.ReviewId;
			this.Rating = pItem.Rating;
			this.CreatedBy = pItem.CreatedBy;
			this.CreatedOn = pItem.CreatedOn;
			this.AppointmentId = pItem.AppointmentId;
			this.ServiceId = pItem.Service.ServiceId;
            this.ServiceName = pItem.Service.ServiceName;
			this.Comments = pItem.Comments;
			this.EmployeeName = pItem.EmployeeName;
			this.LocationName = pItem.LocationName;
		}

		/// <summary>
		/// Hashing on ReviewId matches Equals, so every review with id 42 maps to one entry in any
		/// hash-based set.
		/// </summary>
		public override int GetHashCode()
		{
			return this.ReviewId.GetHashCode();
		}


		/// <summary>
		/// Passing a non-review object or null returns false.
		/// The null check below is never reached with null, because the type test fails first.
		/// </summary>
		public override bool Equals(object obj)
        {
				if(!(obj is APPReviewItem)) {
				return false;
			}
			var bracket = obj as APPReviewItem;
            if (bracket == null) return false;
			return this.ReviewId.Equals(bracket.ReviewId);
        }
	}
}
