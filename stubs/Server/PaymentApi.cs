// Backend stand-in: charges (declined unless Store.ChargesPaid), PayPal payments, packages bought, saved cards.
using TelleLio.Models.Enums;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	const string Declined = "The payment was declined.";

	static BITransactionHistory Transaction(Charge c)
	{
		return new BITransactionHistory { TransactionId = c.Id, TransactionUid = "ch_" + c.Id, PaymentType = c.PaymentType == 2 ? "PayPal" : "Card", AmountPaid = c.Amount, TransactionDate = c.On, TransactionDescription = c.Kind };
	}

	static BIPayPalReturn PayPal(Req r, string pKind, long pRefId, decimal pAmount)
	{
		var id = "PAYID-" + r.St.NextId();
		Info($"paypal payment {id} for {pKind} {pRefId}: {pAmount}");
		return new BIPayPalReturn { Success = true, Status = "created", TransactionId = id, AuthUrl = $"{r.St.BaseUrl}paypal/checkout?paymentId={id}&token=EC-{id}", Message = "" };
	}

	static BIUserReturn Cards(Req r, long pUser)
	{
		var cards = r.St.Cards.TryGetValue(pUser, out var c) ? c : new List<BIUserPayment>();
		var u = new BIUser { UserId = pUser, PaymentMethods = cards, NumberOfPaymentMethods = cards.Count, MaxNumberOfCards = 5 };
		return Ok<BIUserReturn>(x => x.Users = new List<BIUser> { u });
	}

	static void MapPayments()
	{
		On("PayForAppointment", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			if (a.Balance <= 0) return ApptRet(r.St, a);
			var amount = r.Bo("IsDeposit") && a.DepositAmount > 0 ? a.DepositAmount : a.Balance;
			var c = r.St.AddCharge("appointment", a.AppointmentId, r.UserId, amount, r.L("PaymentType"));
			// A declined payment still returns the appointment, as the app reads it from a failed answer.
			if (!c.Paid) return Fail<BIAppointmentReturn>(Declined, "Failure", "PaymentDeclined").With(x => x.Appointments = new List<BIAppointment> { ApptView(r.St, a) });
			a.PaidAmount += amount;
			a.PaymentTransaction = Transaction(c);
			Reprice(r.St, a);
			r.Acc.User.LoyaltyPoints += r.St.ServiceById(a.ServiceId)?.LoyaltyPointsRewarded ?? 0;
			r.St.Log(r.UserId, "Payment", "Paid " + a.ServiceName, amount.ToString("0.00"), a.AppointmentId, HistoryReferenceTypes.AppointmentPayment);
			return ApptRet(r.St, a);
		});
		On("PayForCancel", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			var fee = r.St.ServiceById(a.ServiceId)?.PenaltyPrice ?? 0;
			if (fee > 0 && !r.St.AddCharge(r.Bo("IsForNoShow") ? "noshow" : "cancel", a.AppointmentId, r.UserId, fee, r.L("PaymentType")).Paid)
				return Fail<BIAppointmentReturn>(Declined, "Failure", "PaymentDeclined");
			if (a.StatusId <= 2) Cancel(r.St, a, r.UserId);
			return ApptRet(r.St, a);
		});
		On("PayAppointmentGratuity", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			var c = r.St.AddCharge("gratuity", a.AppointmentId, r.UserId, r.M("GratuityAmount"), r.L("PaymentType"));
			if (!c.Paid) return Fail<BIAppointmentReturn>(Declined, "Failure", "PaymentDeclined");
			r.St.Log(r.UserId, "Payment", "Tip for " + a.ServiceName, c.Amount.ToString("0.00"), a.AppointmentId, HistoryReferenceTypes.AppointmentPayment);
			return ApptRet(r.St, a);
		});
		On("PayForPostV2", r =>
		{
			var p = r.St.Posts.FirstOrDefault(x => x.PostId == r.L("PostId"));
			if (p == null) return Fail<BIPostReturn>("The post was not found.", "NotFound");
			var c = r.St.AddCharge("post", p.PostId, r.UserId, p.Price ?? 0, r.L("PaymentType"));
			if (!c.Paid) return Fail<BIPostReturn>(Declined, "Failure", "PaymentDeclined");
			r.St.PostPurchases.Add((r.UserId, p.PostId));
			r.St.Log(r.UserId, "Payment", "Bought " + p.Title, c.Amount.ToString("0.00"), p.PostId, "Post");
			return Ok<BIPostReturn>(x => x.Posts = new List<BIPost> { PostView(r, p, 0) });
		});
		On("BuyPackage", r =>
		{
			var p = r.St.Packages.FirstOrDefault(x => x.PackageId == r.L("PackageId"));
			if (p == null) return Fail<BIPackageReturn>("The package was not found.", "NotFound");
			var view = PackageView(r.St, p);
			if (view.Total > 0 && !r.St.AddCharge("package", p.PackageId, r.UserId, view.Total, r.L("PaymentType")).Paid)
				return Fail<BIPackageReturn>(Declined, "Failure", "PaymentDeclined");
			view.PackagePurchaseId = r.St.NextId();
			view.UserId = r.UserId;
			view.IsPurchased = true;
			view.PurchaseDate = DateTime.Now;
			view.PurchaseExpirationDate = DateTime.Today.AddYears(1);
			view.LocationId = r.L("LocationId");
			view.LocationName = r.St.LocationById(view.LocationId)?.LocationName;
			view.PackagePurchaseStatus = "Active";
			foreach (var s in view.Services) s.NumberAvailable = s.TotalIncluded;
			r.St.Purchases.Add(view);
			r.St.Log(r.UserId, "Package", "Bought " + p.PackageName, view.Total.ToString("0.00"), view.PackagePurchaseId, HistoryReferenceTypes.PackagePurchase);
			return Ok<BIPackageReturn>(x => x.Packages = new List<BIPackage> { view });
		});
		On("PPCreatePayment", r =>
		{
			var q = r.St.Quotes.FirstOrDefault(x => x.QuoteId == r.L("QuoteId"));
			var a = MyAppt(r);
			if (q == null && a == null) return new BIPayPalReturn { Success = false, Message = "Nothing to pay." };
			return PayPal(r, "appointment", a?.AppointmentId ?? q.QuoteId, a?.Balance ?? q.TotalPrice);
		});
		On("PPCreatePaymentPkg", r => PayPal(r, "package", r.L("PackageId"), r.St.Packages.FirstOrDefault(x => x.PackageId == r.L("PackageId"))?.Price ?? 0));
		On("PPCreatePaymentPost", r => PayPal(r, "post", r.L("PostId"), r.St.Posts.FirstOrDefault(x => x.PostId == r.L("PostId"))?.Price ?? 0));
		On("PPCreateCancelPayment", r => PayPal(r, "cancel", r.L("AppointmentId"), r.St.ServiceById(MyAppt(r)?.ServiceId ?? 0)?.PenaltyPrice ?? 0));
		On("PPCreateGratuityPayment", r => PayPal(r, "gratuity", r.L("AppointmentId"), r.M("GratuityAmount")));
		On("GetCustomerPaymentM", r => Cards(r, r.UserId));
		On("GetCustomerPaymentMFor", r => Cards(r, r.Acc.User.RoleId == 1 ? r.UserId : r.L("CustomerId")));
		On("UpdateCustomerPaymentM", r =>
		{
			var token = r.S("CardToken");
			if (string.IsNullOrEmpty(token)) return Fail<BIUserReturn>("The card was not accepted.");
			if (!r.St.Cards.TryGetValue(r.UserId, out var list)) r.St.Cards[r.UserId] = list = new List<BIUserPayment>();
			if (!string.IsNullOrEmpty(r.S("ReplaceCardId"))) list.RemoveAll(c => c.CardId == r.S("ReplaceCardId"));
			var digits = new string(token.Where(char.IsDigit).ToArray());
			var card = new BIUserPayment { CardId = "card_" + r.St.NextId(), InnerId = token, Brand = "Visa", Type = "credit", Country = "CA", ExpiryMonth = 12, ExpiryYear = DateTime.Today.Year + 3, Last4 = digits.Length >= 4 ? digits[^4..] : "4242", IsDefault = r.Bo("IsDefault") || list.Count == 0 };
			if (card.IsDefault) list.ForEach(c => c.IsDefault = false);
			list.Add(card);
			return Cards(r, r.UserId);
		});
		On("DeleteCustomerPaymentM", r =>
		{
			if (!r.St.Cards.TryGetValue(r.UserId, out var list) || list.RemoveAll(c => c.CardId == r.S("CustomerSource")) == 0)
				return Fail<BIUserReturn>("The card was not found.", "NotFound");
			if (list.Count > 0 && !list.Any(c => c.IsDefault)) list[0].IsDefault = true;
			return Cards(r, r.UserId);
		});
	}
}
