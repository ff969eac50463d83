// Backend stand-in: the booking wizard's calls (reserve, update, book several, pay for several, coupon use, user information).
using Newtonsoft.Json.Linq;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	/// <summary>Books one wizard item through Book: its quote item, staff, time, coupon, package and request.</summary>
	static BIAppointmentReturn BookItem(Req r, JObject a)
	{
		var item = a.Value<long?>("QuoteItemId") ?? 0;
		var b = new JObject(a)
		{
			["QuoteHeaderId"] = r.St.Quotes.FirstOrDefault(q => q.Items.Any(i => i.ItemId == item))?.QuoteId ?? 0,
			["EmployeeId"] = a["StaffId"] ?? a["ProviderId"], ["StartTime"] = a["TimeFrom"], ["SpecialRequest"] = a["SpecialRequestMessage"] ?? a["Notes"],
			["MobileService"] = a["IsMobile"], ["DiscountId"] = a["CouponId"], ["CompanyId"] = r.L("CompanyId")
		};
		return (BIAppointmentReturn)Book(new Req { St = r.St, B = b, Http = r.Http, Acc = r.Acc });
	}

	/// <summary>Charges the balance of an appointment; true when nothing is due or the charge went through.</summary>
	static bool Charge(Req r, BIAppointment a, long pType)
	{
		if (a.Balance <= 0) return true;
		var c = r.St.AddCharge("appointment", a.AppointmentId, a.CustomerId, a.Balance, pType);
		if (!c.Paid) return false;
		a.PaidAmount += c.Amount;
		a.PaymentTransaction = Transaction(c);
		Reprice(r.St, a);
		r.St.Log(a.CustomerId, "Payment", "Paid " + a.ServiceName, c.Amount.ToString("0.00"), a.AppointmentId, HistoryReferenceTypes.AppointmentPayment);
		return true;
	}

	/// <summary>Whether the caller may book: each prerequisite service done, a required in-store consultation done, a required in-app one answered.</summary>
	static BIMessagePrompt CanBook(Req r, long pId, IEnumerable<BIService> pPreReqs, string pInStore, long pInStoreId, string pInApp)
	{
		bool Done(long pSvc) => r.St.Appointments.Any(a => a.CustomerId == r.UserId && a.ServiceId == pSvc && a.StatusId == 6);
		var ret = new BIMessagePrompt { KeepProcessing = true };
		foreach (var p in pPreReqs ?? Enumerable.Empty<BIService>()) ret.Requirements.Add(new BIRequirement { RequirementType = "P", IsFulfilled = Done(p.ServiceId) });
		if (pInStore == "R") ret.Requirements.Add(new BIRequirement { RequirementType = "S", IsFulfilled = Done(pInStoreId) });
		var consult = r.St.Consultations.LastOrDefault(c => c.Customer?.UserId == r.UserId && c.Service?.ServiceId == pId);
		if (pInApp == "R") ret.Requirements.Add(new BIRequirement { RequirementType = "A", IsFulfilled = consult?.Status == 1, IsInProgress = consult != null && consult.Status != 1 });
		ret.Success = ret.Requirements.All(x => x.IsFulfilled);
		ret.Message = ret.Success ? "" : "Requirements must be met before booking.";
		return ret;
	}

	static void MapWizard()
	{
		On("GetUserInformation", r => Ok<BIUserInformationReturn>(x => x.User = new BIUserInformation { ClientId = r.UserId }));
		On("ReserveAppointment", r => BookItem(r, r.B));
		On("UpdateFields", r =>
		{
			var upd = r.B["UpdatedAppointment"] as JObject;
			var a = r.St.Appointments.FirstOrDefault(x => x.AppointmentId == (upd?.Value<long?>("AppointmentId") ?? 0) && x.CustomerId == r.UserId);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			a.SpecialRequest = upd.Value<string>("SpecialRequestMessage") ?? a.SpecialRequest;
			if (r.L("Action") == 2 && !Charge(r, a, 2)) return Fail<BIAppointmentReturn>(Declined, "Failure", "PaymentDeclined");
			return ApptRet(r.St, a);
		});
		On("GetPaymentMethodForAppointment", r =>
		{
			var c = r.St.Charges.LastOrDefault(x => x.Kind == "appointment" && x.RefId == r.L("AppointmentId") && x.UserId == r.UserId);
			var card = r.St.Cards.GetValueOrDefault(r.UserId)?.FirstOrDefault(x => x.IsDefault);
			return new BIPaymentMethod { Type = c?.PaymentType ?? 1, CardId = c == null || c.PaymentType == 1 ? card?.CardId : null };
		});
		On("BookMultipleAppointments", r => Ok<BIBookMultipleAppointmentsReturn>(x =>
		{
			foreach (var a in (r["Appointments"] as JArray ?? new JArray()).OfType<JObject>())
			{
				var one = BookItem(r, a);
				x.Payloads.Add(new BIBookAppointmentPayload { Appointment = one.Appointments?.FirstOrDefault() ?? new BIAppointment { AppointmentId = a.Value<long?>("AppointmentId") ?? 0 }, AppointmentSuccess = one.Success, Message = one.Message });
			}
		}));
		On("PayForAppointments", r => Ok<BIPayForAppointmentsReturn>(x =>
		{
			foreach (var id in r.O<List<long>>("AppointmentIds") ?? new List<long>())
			{
				var a = r.St.Appointments.FirstOrDefault(y => y.AppointmentId == id && y.CustomerId == r.UserId);
				var paid = a != null && Charge(r, a, string.IsNullOrEmpty(r.S("CardId")) ? 2 : 1);
				x.PostBookItemsResults.Add(new BasicResponseItem { Success = paid, Status = paid ? "Success" : "Failure", Message = paid ? "" : Declined, expenseOrderItem = new ExpenseOrderItem { booking = new ExpenseOrderBooking { BookingID = id } } });
			}
		}));
		On("RedeemCoupon", r =>
		{
			var d = r.St.PromoCodes.FirstOrDefault(x => x.DiscountId == r.L("CouponId"));
			if (d == null) return Fail<SvcReturn>("The coupon was not found.", "NotFound");
			r.St.CouponUses[(r.UserId, d.DiscountId)] = (int)r.L("UseCount");
			return Ok<SvcReturn>();
		});
	}
}
