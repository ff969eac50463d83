/*
 * A service charge that is either a percentage ("P") or a fixed amount ("F"). Display and
 * scaled-percentage values are derived from Charge, and the rest are stored fields.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BIServiceCharge : BaseModel
	{
		public BIServiceCharge()
		{
		}

		public Int64 ChargeId { get; set; }

		public String ChargeName { get; set; }

		public String ChargeDisplayName
		{
			get
			{
				// For "P", the name "Tip" with Charge 12.345 gives "Tip (12.35%)". For "F",
				// CurrencySymbol "$" with Charge 5 gives "Tip ($5)". Any other ChargeType,
				// including lowercase, returns the name unchanged.
				String ret = ChargeName;

				if (ChargeType == "P")
					ret += String.Format(" ({0}%)", Math.Round(Charge, 2, MidpointRounding.AwayFromZero));
				else if (ChargeType == "F")
					ret += String.Format(" ({0}{1})", CurrencySymbol, Math.Round(Charge, 2, MidpointRounding.AwayFromZero));

				return ret;
			}
		}

		public String ChargeType { get; set; }

		public Decimal Charge { get; set; }

		public Int64 ChargePercentageDecimal
		{
			get
			{
				if (ChargeType == "P")
				{
					// Scales the percentage by 10000 and truncates toward zero: 7.5 gives 75000
					// and 0.12345 gives 1234. Non-percentage charges give 0.
					return (Int64)(Charge * 10000);
				}

				return 0;
			}
		}

		public Boolean Enabled { get; set; }

		public String APITypeId { get; set; }

		public String APIUID { get; set; }

		public String CurrencySymbol { get; set; }

		public Int64 TransactionChargeId { get; set; }

		public Decimal ChargeAmount { get; set; }

		public Boolean AutoApplied { get; set; }

		/// <summary>
		/// Starts as true, so a new charge counts as exempted until it is set otherwise.
		/// </summary>
		public Boolean? ChargeExempted { get; set; } = true;

		public Boolean? DefaultShouldAutoApply { get; set; }

		public Boolean? DefaultAllowExemption { get; set; }

		public Boolean? DefaultDisplayOnReceipt { get; set; }
	}

}
