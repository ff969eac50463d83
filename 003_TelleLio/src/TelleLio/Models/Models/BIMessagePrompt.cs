/*
 * Three models used in booking prompts. BIRequirement is a typed requirement with fulfilled and
 * in-progress flags. BIPackageService describes a service inside a package, with minutes,
 * redemption totals and a derived hours value. BIMessagePrompt is a result message with a title,
 * penalty details and a list of requirements, which UpdateRequirement edits in place.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIRequirement : BaseModel
	{
		public BIRequirement() { }
		public string RequirementType { get; set; }
		public bool IsFulfilled { get; set; }
		public bool IsInProgress { get; set; }
	}

	public class BIPackageService : BaseModel
	{
		public BIPackageService() { }

		public long ServiceId { get; set; }
		public long CompanyId { get; set; }
		public long PackageServiceTypeId { get; set; }
		public long ServiceTypeId { get; set; }
		public string ServiceName { get; set; }
		public long ServiceMinutes { get; set; }
		/// <summary>
		/// Minutes over 60, rounded to two decimals with midpoint away from zero. For example, 45
		/// gives 0.75, 50 gives 0.83 and 1 gives 0.02. It is computed on every read and cannot be
		/// set.
		/// </summary>
		public decimal ServiceHours { 
			get
			{
				return Math.Round(((decimal)ServiceMinutes / 60.0M), 2, MidpointRounding.AwayFromZero);
			} 
		}
		public string ShortDesc { get; set; }
		public string LongDesc { get; set; }
		public long NumberAvailable { get; set; }

		public long TotalRedeemedItems { get; set; }
		public decimal TotalRedeemedHours { get; set; }
		public DateTime? LastRedeemedOn { get; set; }
		public long TotalIncluded { get; set; }


	}

	public class BIMessagePrompt : BaseModel
	{
		/// <summary>
		/// Requirements starts empty. KeepProcessing is set to false explicitly, even though that
		/// is already the default.
		/// </summary>
		public BIMessagePrompt() : base()
		{
			Requirements = new List<BIRequirement>();
			KeepProcessing = false;
		}

		public bool Success { get; set; }
		public bool KeepProcessing { get; set; }
		public string Message { get; set; }
		public string Title { get; set; }
		public bool IsMessage { get; set; }
		public bool IsPenaltyApplied { get; set; }
		public string PenaltyMessage { get; set; }
		public decimal PenaltyPrice { get; set; }
		public List<BIRequirement> Requirements { get; set; }

		/// <summary>
		/// Sets both flags on every requirement whose type equals pType with case-sensitive string
		/// equality, not only the first match. pInProgress defaults to false, so a call without it
		/// clears any in-progress state. If no type matches, nothing changes.
		/// </summary>
		public void UpdateRequirement(string pType, bool pStatus, bool pInProgress = false)
		{
			foreach (BIRequirement item in Requirements)
			{
				if (item.RequirementType == pType)
				{
					item.IsFulfilled = pStatus;
					item.IsInProgress = pInProgress;
				}
			}
		}
	}
}
