/*
 * Maps an activity history record from the BIActivityHistory model into a SQLite-mapped class
 * keyed by ActivityId. Equals and GetHashCode both use ActivityId alone, so hash-based collections
 * treat two records with the same id as one item, whatever their other fields hold.
 */
using System;
using TelleLio.Models.Models;
using SQLite;

namespace SharedCore.Domain
{
	public class APPActivityHistory
	{
		[PrimaryKey]
		public long ActivityId { get; set; }

		public long UserId { get; set; }

		public long CompanyId { get; set; }

		public string ActivityType { get; set; }

		public string ReferenceType { get; set; }

		public long ReferenceId { get; set; }

		public string Name { get; set; }

		public DateTime Date { get; set; }

		public string Description { get; set; }

		/// <summary>
		/// Sets the strings to empty and Date to the current local time. ActivityId stays 0, so all
		/// unsaved instances compare equal to each other.
		/// </summary>
		public APPActivityHistory()
		{
			ActivityId = 0;

			ActivityType = "";

			ReferenceId = 0;

			Name = "";

			Date = DateTime.Now;

			Description = "";

			ReferenceType = "";
		}

		/// <summary>
		/// Copies every field from pItem, so a null pItem throws.
		/// </summary>
		public APPActivityHistory(BIActivityHistory pItem)
		{
			CompanyId = pItem.CompanyId;

			UserId = pItem.UserId;

			ActivityId = pItem.ActivityId;

			ActivityType = pItem.ActivityType;

			ReferenceId = pItem.ReferenceId;

			Name = pItem.Name;

			Date = pItem.Date;

			Description = pItem.Description;

			ReferenceType = pItem.ReferenceType;
		}




		public override int GetHashCode()
		{
			return ActivityId.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			// Passing an object of another type, or null, returns false.
			if (!(obj is APPActivityHistory))
			{
				return false;
			}
			var item2 = obj as APPActivityHistory;

			if (item2 == null)
			{
				return false;
			}
			  
			return ActivityId.Equals(item2.ActivityId);
		}

         

	}
}
