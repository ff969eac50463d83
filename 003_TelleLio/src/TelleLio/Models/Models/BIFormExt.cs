/*
 * Form data sent to the service layer. BIFormExt describes one form issued to a company's
 * customer: its tracking, form and answer ids, lifecycle dates, last reminder and the channels
 * used, permission and visibility flags, and an optional PDF as Base64. BIFormExtListReturn wraps
 * a list of them and has a typed FromCoreReturn factory.
 */
using TelleLio.Models.Converters;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	//Custom GenericForm return used for SVC layer
	public class BIFormExt : BaseModel
	{		
		public BIFormExt()
		{
		}

		public Int64 CompanyId { get; set; }

		public Int64? CustomerId { get; set; }

		public Int64 TrackingId { get; set; }

		public Int64 FormId { get; set; }

		public string FormGuid { get; set; }

		/// <summary>
		/// AnswerId is nullable, while FormId and TrackingId are always present.
		/// </summary>
		public Int64? AnswerId { get; set; }

		public String AnswerGuid { get; set; }

		public String ViewerUrl { get; set; }

		public DateTime InitiatedOn { get; set; }

		public String Status { get; set; }

		public DateTime? ExpireOn { get; set; }

		public DateTime? RenewOn { get; set; }

		public String FormDescription { get; set; }

		public DateTime? CompletedOn { get; set; }

		public BIAppointment AppointmentAssigned { get; set; }

		/// <summary>
		/// LastReminderOn is paired with one flag for each channel, SMS, email and push, that the
		/// last reminder used.
		/// </summary>
		public DateTime? LastReminderOn { get; set; }

		public Boolean LastReminderBySms { get; set; }

		public Boolean LastReminderByEmail { get; set; }

		public Boolean LastReminderByPush { get; set; }

		/// <summary>
		/// CanSendReminder, CanViewForm, CanFill and CanShare are plain flags set by whoever builds
		/// the model; nothing here computes them.
		/// </summary>
		public Boolean CanSendReminder { get; set; }

		public Boolean CanViewForm { get; set; }	//If the form has not fully been submitted, we show an empty form instead of a response

		/// <summary>
		/// PDFBase64 holds the PDF content as Base64 text, and PDFFileName gives its name.
		/// </summary>
		public String PDFBase64 { get; set; }
		public String PDFFileName { get; set; }
		public Boolean RequiredBeforeAppointment { get; set; }
		public String CustomerFirstName { get; set; }
		public String CustomerLastName { get; set; }
		public String TimeZone { get; set; }
		public Boolean CanFill { get; set; }
		public Boolean CanShare { get; set; }
		public Boolean IsVisibile { get; set; }
		public Boolean IsNotificationSent { get; set; }

		/// <summary>
		/// Only set when this is a guest form from an appointment
		/// </summary>
		public Int64? AppointmentGuestId { get; set; }
	}

	public class BIFormExtListReturn : GenericSvcReturn<BIFormExtListReturn>
	{
		public BIFormExtListReturn()
		{
			// Items starts empty, so an empty result serializes as an empty list, not null.
			Items = new List<BIFormExt>();
		}

		public List<BIFormExt> Items { get; set; }

		/// <summary>
		/// Hides the base factory and casts the generic result to BIFormExtListReturn.
		/// </summary>
		new public static BIFormExtListReturn FromCoreReturn(CoreReturn pRet, String pLang)
		{
			return (BIFormExtListReturn)GenericSvcReturn<BIFormExtListReturn>.FromCoreReturn<BIFormExtListReturn>(pRet, pLang);
		}
	}
}
