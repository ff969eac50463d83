using System;
using SharedCore.Enums;
using TelleLio.Models.Models;

namespace TelleLio.AndroidNS
{
	/// The system notes that the appointment's chat carries to the staff and the business.
	public enum SystemMessageCode
	{
		PAYMENT_PENDING,
		REQUEST_RATING,
		PREBOOKED_DATES_AVAILABLE
	}

	public partial class AppointmentDetailActivity
	{
		/// Tells the appointment's staff member, through the chat hub, what the appointment now waits for.
		public void UpdateMessagesStaff(SystemMessageCode pCode, ScheduleItemType pType)
		{
			SendSystemMessage(pCode, pType, mAppointment?.Staff?.EmployeeId ?? 0);
		}

		/// The same note to the business (no single recipient).
		public void UpdateMessagesAdmin(SystemMessageCode pCode, ScheduleItemType pType)
		{
			SendSystemMessage(pCode, pType, 0);
		}

		void SendSystemMessage(SystemMessageCode pCode, ScheduleItemType pType, long pTargetUserId)
		{
			if (BookItApp.ChatHubProxy == null || mAppointmentId == 0) { return; }
			var chat = new BIChat
			{
				MessageGuid = Guid.NewGuid(),
				CompanyId = BookItApp.Auth.CompanyId,
				SentById = BookItApp.Auth.UserId,
				SentOn = DateTime.Now,
				TargetUserId = pTargetUserId,
				Message = pCode.ToString()
			};
			if (pType == ScheduleItemType.AppConsultation) { chat.ConsultId = mAppointmentId; } else { chat.AppointmentId = mAppointmentId; }
			BookItApp.ChatHubProxy.Invoke("SendGroup", chat);
		}
	}
}
