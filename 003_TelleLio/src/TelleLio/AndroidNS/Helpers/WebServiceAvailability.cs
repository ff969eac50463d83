using System.Collections.Generic;
using System.Linq;
using Android.App;
using BookItCore;
using BookItCore.AppLocalization;
using SharedCore.Domain;

namespace BookItCore
{
	public static class APPConstant
	{
		public const string StatusSuccess = "Success";
		public const string StatusFailed = "Failed";
	}
}

namespace TelleLio.AndroidNS.Helpers
{
	/// <summary>
	/// Checks what the review screen asks before it changes the appointments: whether add-ons may be
	/// added or changed, and the wizard's quote priced again for the appointments as they now stand.
	/// Called from worker threads.
	/// </summary>
	public static class WebServiceAvailability
	{
		/// Add-ons can be added only when the appointment offers them.
		public static APPMessage<bool> ValidateAddAddOnRequest(Activity pActivity, List<long> pAddOnIds, APPAppointmentItem pAppt)
		{
			return Check(pAddOnIds.All(id => pAppt.AvailableAddOns != null && pAppt.AvailableAddOns.Any(x => x.AddOnId == id)));
		}

		/// Add-ons can be changed only when the appointment holds them.
		public static APPMessage<bool> ValidateChangeAddOnRequest(Activity pActivity, List<long> pAddOnIds, APPAppointmentItem pAppt)
		{
			return Check(pAddOnIds.All(id => pAppt.SelectedAddOns != null && pAppt.SelectedAddOns.Any(x => x.AddOnId == id)));
		}

		/// <summary>
		/// In the wizard each appointment is reserved again on the quote with its own coupon and
		/// package, so its pricing is the server's; Data is the list as priced. Outside the wizard
		/// there is no quote and the list is returned as it is.
		/// </summary>
		public static APPMessage<List<APPAppointmentItem>> SelectScheduleItemForBook(Activity pActivity, List<APPAppointmentItem> pAppointments)
		{
			bool success = true;
			if (pActivity is WizardActivity wizard)
			{
				foreach (var appt in pAppointments)
				{
					success = success && wizard.ReserveQuote(appt).Result;
				}
			}
			var ret = Check(success);
			return new APPMessage<List<APPAppointmentItem>> { Status = ret.Status, Message = ret.Message, Data = pAppointments };
		}

		static APPMessage<bool> Check(bool pValid)
		{
			return new APPMessage<bool>
			{
				Data = pValid,
				Status = pValid ? APPConstant.StatusSuccess : APPConstant.StatusFailed,
				Message = pValid ? "" : Messages.common_pleaseTryAgainLater + "\n"
			};
		}
	}
}
