// Backend stand-in: availability, quotes, appointments, add-ons, reviews.
using TelleLio.Models.Enums;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	static readonly string[] mStatusNames = { "", "Requested", "Booked", "In progress", "In progress", "Cancelled", "Complete" };

	static void SetStatus(BIAppointment a, long pStatus)
	{
		a.StatusId = pStatus;
		a.Status = new BIAppointmentStatus { StatusId = pStatus, Status = mStatusNames[pStatus] };
		a.LastChange = a.UpdatedOn = DateTime.Now;
	}

	/// <summary>Appointments whose time has passed are complete.</summary>
	static void Settle(Store st)
	{
		foreach (var a in st.Appointments.Where(x => x.StatusId == 2 && x.AppointmentDate + x.EndTime < DateTime.Now))
			SetStatus(a, 6);
	}

	static List<BIAddOn> PriceAddOns(Store st, BIService svc, IEnumerable<BIAddOn> pAsked)
	{
		var list = new List<BIAddOn>();
		foreach (var a in pAsked ?? Enumerable.Empty<BIAddOn>())
		{
			var c = svc?.AddOns?.FirstOrDefault(x => x.AddOnId == a.AddOnId);
			if (c == null) continue;
			var qty = Math.Max(1, a.QuantityPurchased);
			list.Add(new BIAddOn { AddOnId = c.AddOnId, AppointmentAddOnId = st.NextId(), Name = c.Name, Description = c.Description, Price = c.Price, SubTotal = c.Price * qty, QuantityPurchased = qty, TimeInMinutes = c.TimeInMinutes, Active = true, IsPurchased = true });
		}
		return list;
	}

	/// <summary>What a promo code takes off pPrice: a percentage ("%") or an amount, at most the price.</summary>
	static decimal Off(BIServiceDiscount d, decimal pPrice) => d == null ? 0 : Math.Min(pPrice, d.DiscountType == "%" ? Math.Round(pPrice * d.DiscountAmount / 100m, 2) : d.DiscountAmount);

	/// <summary>The appointment's price before a promo code: the service (or class) times the quantity, and the add-ons.</summary>
	static decimal Gross(Store st, BIAppointment a)
	{
		decimal basePrice = a.IsClassAppointment ? st.ClassById(a.ServiceId)?.Class.Price ?? 0 : st.ServiceById(a.ServiceId)?.Price ?? 0;
		if (a.PackagePurchaseId.HasValue) basePrice = 0;
		return basePrice * Math.Max(1, a.Qty ?? 1) + (a.PurchasedAddOns ?? new List<BIAddOn>()).Sum(x => x.SubTotal);
	}

	static void Reprice(Store st, BIAppointment a)
	{
		var sub = Gross(st, a);
		sub -= Off(a.AppliedDiscount, sub);
		a.Price = sub;
		a.CompanyTaxPercent = st.Company.TaxPercent;
		a.Tax = Math.Round(sub * st.Company.TaxPercent / 100m, 2);
		a.Total = a.Price + a.Tax;
		a.Balance = Math.Max(0, a.Total - a.PaidAmount);
		a.Paid = a.Balance == 0;
		a.AddOnsSummary = string.Join(", ", (a.PurchasedAddOns ?? new List<BIAddOn>()).Select(x => x.Name));
	}

	/// <summary>Is the staff member free from pStart to pEnd, leaving out one appointment and one quote?</summary>
	static bool StaffFree(Store st, long pStaff, DateTime pStart, DateTime pEnd, long pSkipAppt = 0, long pSkipQuote = 0)
	{
		if (st.Appointments.Any(a => a.EmployeeId == pStaff && a.AppointmentId != pSkipAppt && a.StatusId <= 4 && !a.IsClassAppointment && a.AppointmentDate + a.StartTime < pEnd && pStart < a.AppointmentDate + a.EndTime))
			return false;
		if (st.Quotes.Any(q => q.QuoteId != pSkipQuote && !q.IsBooked && q.ExpiresOn > DateTime.Now && q.Items.Any(i => i.EmployeeId == pStaff && i.RequestedDate < pEnd && pStart < i.RequestedDate.Date + i.EndTime)))
			return false;
		return !st.Sessions.Any(s => s.StaffId == pStaff && s.Start < pEnd && pStart < s.End);
	}

	/// <summary>Open slots of a service worked out from staff hours, bookings and reserved quotes.</summary>
	static List<BIAvailability> Availability(Store st, BIService svc, long pLocation, long pStaff, DateTime pFrom, int pDays, long pExtraMins, long pSkipAppt = 0)
	{
		var list = new List<BIAvailability>();
		var length = TimeSpan.FromMinutes(svc.LengthMins + pExtraMins);
		for (int d = 0; d < Math.Max(1, pDays); d++)
		{
			var day = pFrom.Date.AddDays(d);
			foreach (var staff in st.Staff.Where(s => s.ServiceIds.Contains(svc.ServiceId) && (pStaff == 0 || s.Employee.EmployeeId == pStaff)))
			{
				foreach (var h in staff.Hours.Where(h => h.Days.Contains((int)day.DayOfWeek) && (pLocation == 0 || h.LocationId == pLocation) && (svc.LocationIds == null || svc.LocationIds.Count == 0 || svc.LocationIds.Contains(h.LocationId))))
				{
					for (var t = h.Start; t + length <= h.End; t += TimeSpan.FromMinutes(30))
					{
						var start = day + t;
						if (start <= DateTime.Now || !StaffFree(st, staff.Employee.EmployeeId, start, start + length, pSkipAppt)) continue;
						list.Add(new BIAvailability { CompanyId = st.Company.CompanyId, ServiceId = svc.ServiceId, LocationId = h.LocationId, LocationName = st.LocationById(h.LocationId)?.LocationName, EmployeeId = staff.Employee.EmployeeId, EmployeeName = staff.Employee.FirstName + " " + staff.Employee.LastName, Date = day, StartTime = t, EndTime = t + length, IntStart = t, IntEnd = t + length, LastTouch = DateTime.Now });
					}
				}
			}
		}
		return list.OrderBy(x => x.Date).ThenBy(x => x.StartTime).ThenBy(x => x.EmployeeId).ToList();
	}

	static BIAppointment ApptView(Store st, BIAppointment a)
	{
		var staff = st.StaffById(a.EmployeeId)?.Employee;
		a.Employee = staff;
		a.EmployeeName = staff == null ? null : staff.FirstName + " " + staff.LastName;
		a.EmployeeFirstName = staff?.FirstName;
		a.EmployeeLastName = staff?.LastName;
		a.Location = st.LocationById(a.LocationId);
		a.LocationName = a.Location?.LocationName;
		a.TimeZone = a.Location?.Address?.TimeZone;
		var cust = st.AccountById(a.CustomerId)?.User;
		a.CustomerName = cust == null ? null : cust.FirstName + " " + cust.LastName;
		a.CustomerFirstName = cust?.FirstName;
		a.CustomerLastName = cust?.LastName;
		a.Review = st.Reviews.FirstOrDefault(x => x.AppointmentId == a.AppointmentId);
		a.IsReviewed = a.Review != null;
		a.ChatHistory = st.Chats.Where(c => c.AppointmentId == a.AppointmentId).ToList();
		a.UnreadChatCount = UnreadFor(st, a.CustomerId, a.AppointmentId);
		a.Photos = st.Photos.TryGetValue("APPT" + a.AppointmentId, out var p) ? p : new List<string>();
		a.AvailableAddOns = st.ServiceById(a.ServiceId)?.AddOns ?? new List<BIAddOn>();
		a.AppointmentDateStr = a.AppointmentDate.ToString("yyyy-MM-dd");
		SetStatus(a, a.StatusId);
		// The app prices a returned appointment from the first item of its quote: this appointment's own line.
		a.Quote = new BIQuote { QuoteId = a.Quote?.QuoteId ?? 0, IsBooked = true, Items = new List<BIQuoteItem> { ApptQuote(st, a) } };
		return a;
	}

	/// <summary>The appointment's priced line, as the app reads its pricing from AppointmentQuote.</summary>
	static BIQuoteItem ApptQuote(Store st, BIAppointment a)
	{
		var addOns = a.PurchasedAddOns ?? new List<BIAddOn>();
		var item = a.Quote?.Items.FirstOrDefault(i => i.AppointmentId == a.AppointmentId);
		var off = Off(a.AppliedDiscount, Gross(st, a));
		return new BIQuoteItem
		{
			ItemId = item?.ItemId ?? 0, AppointmentId = a.AppointmentId, ServiceId = a.ServiceId, RequestedDate = a.AppointmentDate + a.StartTime, EndTime = a.EndTime, AddOns = addOns,
			AddOnPrice = addOns.Sum(x => x.SubTotal), ServicePrice = a.Price + off - addOns.Sum(x => x.SubTotal), DiscountAmount = off,
			TaxAmount = a.Tax, SubTotal = a.Price, FinalPrice = a.Total, Balance = a.Balance, TotalPaid = a.PaidAmount, DepositValue = a.DepositAmount, Currency = st.Company.Currency,
			Gratuity = st.Charges.Where(c => c.Kind == "gratuity" && c.RefId == a.AppointmentId && c.Paid).Sum(c => c.Amount),
			PackageId = a.PackageId, PackagePurchaseId = a.PackagePurchaseId, AppliedPackageName = a.AppliedPackageName, AppliedPackageType = a.AppliedPackageType
		};
	}

	static BIAppointmentReturn ApptRet(Store st, BIAppointment a) { return Ok<BIAppointmentReturn>(x => { x.Appointments = new List<BIAppointment> { ApptView(st, a) }; x.AppointmentQuote = a.Quote.Items[0]; }); }

	static BIAppointment MyAppt(Req r) { return r.St.Appointments.FirstOrDefault(x => x.AppointmentId == r.L("AppointmentId") && (x.CustomerId == r.UserId || x.EmployeeId == r.UserId)); }

	static BIQuoteItem QuoteItem(Store st, BIService svc, long pStaff, long pLocation, DateTime pStart, List<BIAddOn> pAddOns, int pQty)
	{
		var staff = st.StaffById(pStaff).Employee;
		var mins = svc.LengthMins + pAddOns.Sum(a => a.TimeInMinutes * Math.Max(1, a.QuantityPurchased));
		var price = svc.Price * pQty;
		var addOnPrice = pAddOns.Sum(a => a.SubTotal);
		var tax = Math.Round((price + addOnPrice) * st.Company.TaxPercent / 100m, 2);
		return new BIQuoteItem
		{
			ItemId = st.NextId(), ServiceId = svc.ServiceId, RequestedDate = pStart, EndTime = pStart.TimeOfDay + TimeSpan.FromMinutes(mins), ServiceLengthMins = mins,
			Location = st.LocationById(pLocation), LocationId = pLocation, EmployeeId = pStaff, Employee = new BIUserMin { UserId = pStaff, FirstName = staff.FirstName, LastName = staff.LastName },
			AddedOn = DateTime.Now, BaseServicePrice = svc.Price, ServicePrice = price, AddOnPrice = addOnPrice, AddOns = pAddOns, TaxAmount = tax, SubTotal = price + addOnPrice,
			FinalPrice = price + addOnPrice + tax, Balance = price + addOnPrice + tax, DepositType = svc.DepositType, DepositValue = svc.DepositType == "%" ? Math.Round((price + addOnPrice) * svc.DepositValue / 100m, 2) : svc.DepositValue, Currency = st.Company.Currency, HidePrice = svc.HidePrice
		};
	}

	static void Totals(BIQuote q)
	{
		q.TotalServicePrice = q.Items.Sum(i => i.SubTotal);
		q.TotalTaxAmount = q.Items.Sum(i => i.TaxAmount);
		q.TotalPrice = q.Items.Sum(i => i.FinalPrice);
		q.Balance = q.TotalPrice;
		q.LastUpdate = DateTime.Now;
	}

	/// <summary>Books one appointment for a customer; the staff member must be free.</summary>
	static object Book(Req r)
	{
		var st = r.St;
		var customer = r.L("CustomerId") != 0 && r.Acc.User.RoleId != 1 ? r.L("CustomerId") : r.UserId;
		var a = new BIAppointment { AppointmentId = st.NextId(), AppointmentGuid = Guid.NewGuid(), CompanyId = r.CompanyId, CustomerId = customer, CreatedOn = DateTime.Now, SpecialRequest = r.S("SpecialRequest"), IsMobile = r.Bo("MobileService"), MobileAddress = r.O<BIAddress>("MobileAddress"), PurchasedAddOns = new List<BIAddOn>(), Qty = 1 };
		var sessionId = r.L("ClassScheduleMasterId");
		if (sessionId != 0)
		{
			var s = st.Sessions.FirstOrDefault(x => x.Id == sessionId);
			var c = s == null ? null : st.ClassById(s.ClassId);
			if (c == null) return Fail<BIAppointmentReturn>("The class was not found.", "NotFound");
			if (s.Booked.Contains(customer)) return Fail<BIAppointmentReturn>("You are already booked in this class.");
			if (s.Booked.Count >= c.Class.MaxParticipants) return Fail<BIAppointmentReturn>("The class is full.", "Failure", "NoSlots");
			a.IsClassAppointment = true; a.ServiceId = c.Class.ClassId; a.ServiceName = c.Class.ClassName; a.ClassScheduleMasterId = s.Id;
			a.EmployeeId = s.StaffId; a.LocationId = s.LocationId; a.AppointmentDate = s.Start.Date; a.StartTime = s.Start.TimeOfDay; a.EndTime = s.End.TimeOfDay;
			a.MaxParticipants = c.Class.MaxParticipants;
		}
		else
		{
			var q = st.Quotes.FirstOrDefault(x => x.QuoteId == r.L("QuoteHeaderId"));
			var item = q?.Items.FirstOrDefault(x => x.ItemId == r.L("QuoteItemId"));
			var svc = st.ServiceById(item?.ServiceId ?? r.L("ServiceId"));
			if (svc == null) return Fail<BIAppointmentReturn>("The service was not found.", "NotFound");
			a.IsServiceAppointment = true; a.ServiceId = svc.ServiceId; a.ServiceName = svc.ServiceName;
			if (item != null)
			{
				a.EmployeeId = item.EmployeeId ?? 0; a.LocationId = item.LocationId ?? 0; a.AppointmentDate = item.RequestedDate.Date; a.StartTime = item.RequestedDate.TimeOfDay; a.EndTime = item.EndTime ?? a.StartTime;
				a.PurchasedAddOns = item.AddOns ?? new List<BIAddOn>(); a.Quote = q; a.Qty = st.QuoteQty.GetValueOrDefault(item.ItemId, 1); a.DepositAmount = item.DepositValue;
			}
			else
			{
				a.EmployeeId = r.L("EmployeeId"); a.LocationId = r.L("LocationId"); a.AppointmentDate = (r.D("AppointmentDate") ?? DateTime.Today).Date;
				a.StartTime = r.T("StartTime") ?? TimeSpan.Zero; a.PurchasedAddOns = PriceAddOns(st, svc, r.O<List<BIAddOn>>("AddOns"));
				a.EndTime = a.StartTime + TimeSpan.FromMinutes(svc.LengthMins + a.PurchasedAddOns.Sum(x => x.TimeInMinutes));
				if (a.EmployeeId == 0)
					a.EmployeeId = st.Staff.FirstOrDefault(s => s.ServiceIds.Contains(svc.ServiceId) && StaffFree(st, s.Employee.EmployeeId, a.AppointmentDate + a.StartTime, a.AppointmentDate + a.EndTime))?.Employee.EmployeeId ?? 0;
			}
			if (a.EmployeeId == 0 || st.StaffById(a.EmployeeId) == null || !StaffFree(st, a.EmployeeId, a.AppointmentDate + a.StartTime, a.AppointmentDate + a.EndTime, 0, q?.QuoteId ?? 0))
				return Fail<BIAppointmentReturn>("The selected time is no longer available.", "Failure", "NoSlots");
			a.IsConfirmationRequiredForService = svc.IsConfirmationRequried;
			a.CancellationOptions = svc.CancellationOptions;
			if (q != null) { q.IsBooked = true; item.AppointmentId = a.AppointmentId; }
		}
		var pp = r.L("PackagePurchaseId");
		if (pp != 0)
		{
			var pkg = st.Purchases.FirstOrDefault(x => x.PackagePurchaseId == pp && x.UserId == customer);
			var line = pkg?.Services.FirstOrDefault(x => x.ServiceId == a.ServiceId && x.NumberAvailable > 0);
			if (line == null) return Fail<BIAppointmentReturn>("The package cannot be used for this booking.");
			line.NumberAvailable--; line.TotalRedeemedItems++; line.LastRedeemedOn = DateTime.Now;
			pkg.TotalItemsRedeemed++; pkg.LastRedeemedServiceId = a.ServiceId; pkg.LastRedeemedOn = DateTime.Now;
			a.PackageId = pkg.PackageId; a.PackagePurchaseId = pp; a.AppliedPackageName = pkg.PackageName; a.AppliedPackageType = pkg.PackageType;
		}
		if (r.L("DiscountId") != 0)
			a.AppliedDiscount = st.PromoCodes.FirstOrDefault(x => x.DiscountId == r.L("DiscountId"));
		Reprice(st, a);
		var pay = r["PurchaseRequest"] as Newtonsoft.Json.Linq.JObject;
		if (pay != null && a.Balance > 0)
		{
			var amount = pay.Value<bool?>("IsDeposit") == true && a.DepositAmount > 0 ? a.DepositAmount : a.Balance;
			var charge = st.AddCharge("appointment", a.AppointmentId, customer, amount, pay.Value<long?>("PaymentType") ?? 1);
			if (!charge.Paid) return Fail<BIAppointmentReturn>("The payment was declined.", "Failure", "PaymentDeclined");
			a.PaidAmount += amount;
			Reprice(st, a);
		}
		SetStatus(a, a.IsConfirmationRequiredForService ? 1 : 2);
		// The customer's open form that no appointment asks for yet goes with this one (the app shows it from FormDataId).
		a.FormDataId = st.CustomerForms.FirstOrDefault(f => f.Ext.CustomerId == customer && f.Ext.Status != "Submitted" && !st.Appointments.Any(x => x.FormDataId == f.Data.Id))?.Data.Id ?? 0;
		st.Appointments.Add(a);
		if (a.IsClassAppointment)
		{
			var s = st.Sessions.First(x => x.Id == a.ClassScheduleMasterId);
			s.Booked.Add(customer);
			s.Waiting.RemoveAll(w => w.UserId == customer);
		}
		st.Log(customer, "Appointment", "Booked " + a.ServiceName, $"{a.AppointmentDate:yyyy-MM-dd} {a.StartTime:hh\\:mm}", a.AppointmentId, a.IsClassAppointment ? HistoryReferenceTypes.ClassBooked : HistoryReferenceTypes.AppointmentBooking);
		Info($"booked appointment {a.AppointmentId}: {a.ServiceName} {a.AppointmentDate:yyyy-MM-dd} {a.StartTime:hh\\:mm} staff {a.EmployeeId}");
		return ApptRet(st, a);
	}

	static void Cancel(Store st, BIAppointment a, long pBy)
	{
		SetStatus(a, 5);
		a.CancelledBy = pBy; a.CancelledOn = DateTime.Now;
		var s = st.Sessions.FirstOrDefault(x => x.Id == a.ClassScheduleMasterId);
		s?.Booked.Remove(a.CustomerId);
		var pkg = a.PackagePurchaseId.HasValue ? st.Purchases.FirstOrDefault(x => x.PackagePurchaseId == a.PackagePurchaseId) : null;
		var line = pkg?.Services.FirstOrDefault(x => x.ServiceId == a.ServiceId);
		if (line != null) { line.NumberAvailable++; line.TotalRedeemedItems--; pkg.TotalItemsRedeemed--; }
		st.Log(a.CustomerId, "Appointment", "Cancelled " + a.ServiceName, $"{a.AppointmentDate:yyyy-MM-dd}", a.AppointmentId, a.IsClassAppointment ? HistoryReferenceTypes.ClassCancelled : HistoryReferenceTypes.Appointment);
	}

	static object ChangeAddOns(Req r, Func<List<BIAddOn>, List<BIAddOn>, List<BIAddOn>> pHow)
	{
		var a = MyAppt(r);
		if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
		var asked = PriceAddOns(r.St, r.St.ServiceById(a.ServiceId), r.O<List<BIAddOn>>("AddOns"));
		a.PurchasedAddOns = pHow(a.PurchasedAddOns ?? new List<BIAddOn>(), asked);
		var end = a.StartTime + TimeSpan.FromMinutes((r.St.ServiceById(a.ServiceId)?.LengthMins ?? 0) + a.PurchasedAddOns.Sum(x => x.TimeInMinutes * Math.Max(1, x.QuantityPurchased)));
		if (end > a.EndTime && !StaffFree(r.St, a.EmployeeId, a.AppointmentDate + a.EndTime, a.AppointmentDate + end, a.AppointmentId))
			return Fail<BIAppointmentReturn>("There is not enough time for these add-ons.", "Failure", "NoSlots");
		a.EndTime = end;
		Reprice(r.St, a);
		return ApptRet(r.St, a);
	}

	static void MapBooking()
	{
		On("GetAvailabilityV2", r =>
		{
			var svc = r.St.ServiceById(r.L("ServiceId"));
			if (svc == null) return Fail<BIAppointmentReturn>("The service was not found.", "NotFound");
			var extra = (r.O<List<BIAddOn>>("AddOns") ?? new List<BIAddOn>()).Sum(a => (svc.AddOns?.FirstOrDefault(x => x.AddOnId == a.AddOnId)?.TimeInMinutes ?? 0) * Math.Max(1, a.QuantityPurchased));
			var from = r.D("StartDate") ?? DateTime.Today;
			var days = (int)(r.L("NumberOfDays") == 0 ? 7 : r.L("NumberOfDays"));
			var lead = r.St.Company.MaxBookingLeadTime > 0 ? r.St.Company.MaxBookingLeadTime : 90;
			return Ok<BIAppointmentReturn>(x =>
			{
				x.Availability = Availability(r.St, svc, r.L("LocationId"), r.L("EmployeeId"), from, days, extra);
				x.FirstPossibleBookingDate = DateTime.Today;
				x.LastPossibleBookingDate = DateTime.Today.AddDays(lead);
				x.Service = svc;
			});
		});
		On("ReserveQuote", r =>
		{
			var st = r.St;
			var svc = st.ServiceById(r.L("ServiceId"));
			// A class is quoted as its session: the class's price and length, its staff member and location.
			var cls = svc == null ? st.ClassById(r.L("ServiceId"))?.Class : null;
			if (cls != null) svc = new BIService { ServiceId = cls.ClassId, ServiceName = cls.ClassName, Price = cls.Price, LengthMins = cls.LengthMin, CancellationOptions = cls.CancellationOptions };
			if (svc == null) return Fail<BIQuoteReturn>("The service was not found.", "NotFound");
			var addOns = PriceAddOns(st, svc, r.O<List<BIAddOn>>("AddOns") ?? (r.O<List<long>>("AddOnIds") ?? new List<long>()).Select(id => new BIAddOn { AddOnId = id }).ToList());
			var start = (r.D("RequestedDate") ?? DateTime.Today).Date + (r.T("RequestedTime") ?? TimeSpan.Zero);
			var end = start.AddMinutes(svc.LengthMins + addOns.Sum(a => a.TimeInMinutes));
			var q = st.Quotes.FirstOrDefault(x => x.QuoteId == r.L("QuoteId") && !x.IsBooked);
			var skipAppt = r.Bo("ForReschedule") ? r.L("RescheduleAppointmentId") : 0;
			var staff = r.L("EmployeeId") != 0 ? new[] { r.L("EmployeeId") } : st.Staff.Where(s => s.ServiceIds.Contains(svc.ServiceId)).Select(s => s.Employee.EmployeeId).ToArray();
			var session = cls == null ? null : st.Sessions.FirstOrDefault(x => x.ClassId == cls.ClassId && x.Start == start && x.Booked.Count < cls.MaxParticipants && (r.L("EmployeeId") == 0 || x.StaffId == r.L("EmployeeId")));
			var chosen = cls != null ? session?.StaffId ?? 0 : staff.FirstOrDefault(id => st.StaffById(id) != null && st.StaffById(id).Hours.Any(h => h.Days.Contains((int)start.DayOfWeek) && (r.L("LocationId") == 0 || h.LocationId == r.L("LocationId")) && h.Start <= start.TimeOfDay && end.TimeOfDay <= h.End) && StaffFree(st, id, start, end, skipAppt, q?.QuoteId ?? 0));
			if (chosen == 0 || start <= DateTime.Now)
				return Fail<BIQuoteReturn>("The selected time is no longer available.", "Failure", "NoSlots");
			var location = r.L("LocationId") != 0 ? r.L("LocationId") : st.StaffById(chosen).Hours.First(h => h.Days.Contains((int)start.DayOfWeek)).LocationId;
			if (q == null)
			{
				q = new BIQuote { QuoteId = st.NextId(), QuoteRef = Guid.NewGuid(), CreatedOn = DateTime.Now, Items = new List<BIQuoteItem>(), FormUrls = new List<string>() };
				st.Quotes.Add(q);
				st.QuoteOwners[q.QuoteId] = r.UserId;
			}
			q.Items.RemoveAll(i => i.ItemId == r.L("ItemId"));
			var item = QuoteItem(st, svc, chosen, location, start, addOns, (int)Math.Max(1, r.L("Qty")));
			st.QuoteQty[item.ItemId] = (int)Math.Max(1, r.L("Qty"));
			item.IsMobile = q.IsMobile = r.Bo("IsMobile");
			// The customer's packages with uses left for this service; the one asked for pays the service.
			item.PackagesAvailableIn = st.Purchases.Where(p => p.UserId == r.UserId && p.Services.Any(x => x.ServiceId == svc.ServiceId && x.NumberAvailable > 0))
				.Select(p => Copy(p).With(v => v.PackageOptions = new BIPackageOptions { PackageId = p.PackageId, IsRedeemable = true })).ToList();
			var redeemed = item.PackagesAvailableIn.FirstOrDefault(p => p.PackagePurchaseId == r.L("PackagePurchaseId"));
			if (redeemed != null)
			{
				item.PackageId = redeemed.PackageId; item.PackagePurchaseId = redeemed.PackagePurchaseId; item.AppliedPackageName = redeemed.PackageName; item.AppliedPackageType = redeemed.PackageType;
				item.RedeemedAmount = item.ServicePrice; item.ServicePrice = 0; item.SubTotal = item.AddOnPrice;
			}
			// A promo code asked for (CouponId) comes off the subtotal.
			item.DiscountAmount = Off(st.PromoCodes.FirstOrDefault(d => d.DiscountId == r.L("CouponId")), item.SubTotal);
			item.SubTotal -= item.DiscountAmount;
			item.TaxAmount = Math.Round(item.SubTotal * st.Company.TaxPercent / 100m, 2); item.FinalPrice = item.Balance = item.SubTotal + item.TaxAmount;
			q.Items.Add(item);
			q.ExpiresOn = DateTime.Now.AddMinutes(10);
			Totals(q);
			return Ok<BIQuoteReturn>(x => x.Quote = q);
		});
		Func<Req, Func<BIQuote, object>, object> withQuote = (r, f) =>
		{
			var q = r.St.Quotes.FirstOrDefault(x => x.QuoteId == r.L("QuoteId") && r.St.QuoteOwners.GetValueOrDefault(x.QuoteId) == r.UserId);
			return q == null ? Fail<BIQuoteReturn>("The quote was not found.", "NotFound") : f(q);
		};
		On("ExtendQuote", r => withQuote(r, q =>
		{
			if (q.ExpiresOn < DateTime.Now) return Fail<BIQuoteReturn>("The quote has expired.").With(x => x.IsExpired = true);
			q.ExpiresOn = DateTime.Now.AddMinutes(10);
			return Ok<BIQuoteReturn>(x => x.Quote = q);
		}));
		On("ReleaseQuote", r => withQuote(r, q => { r.St.Quotes.Remove(q); return Ok<BIQuoteReturn>(); }));
		On("ReleaseQuoteItem", r => withQuote(r, q => { q.Items.RemoveAll(i => i.ItemId == r.L("ItemId")); Totals(q); return Ok<BIQuoteReturn>(x => x.Quote = q); }));
		On("BookAppointment", Book);
		On("GetAppointment", r =>
		{
			Settle(r.St);
			var a = MyAppt(r);
			return a == null ? Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound") : ApptRet(r.St, a);
		});
		On("GetAppointments", r =>
		{
			Settle(r.St);
			var mine = r.St.Appointments.Where(a => (a.CustomerId == r.UserId || a.EmployeeId == r.UserId) && a.CompanyId == r.CompanyId).Select(a => ApptView(r.St, a)).OrderBy(a => a.AppointmentDate + a.StartTime).ToList();
			var waits = r.St.Sessions.SelectMany(s => s.Waiting.Where(w => w.UserId == r.UserId).Select(w => (s, w.WaitId))).ToList();
			return Ok<BIAppointmentReturn>(x =>
			{
				x.Appointments = mine.Where(a => a.StatusId == 2 || a.StatusId == 3).ToList();
				x.PendingAppointments = mine.Where(a => a.StatusId == 1).ToList();
				x.CompleteAppointments = mine.Where(a => a.StatusId == 6 && !a.IsReviewed && !a.ReviewSkipped).ToList();
				x.CancelledAppointments = mine.Where(a => a.StatusId == 5).ToList();
				x.InAppConsultations = r.St.Consultations.Where(c => c.Customer?.UserId == r.UserId && c.CompanyId == r.CompanyId).ToList();
				x.ClassWaitingList = waits.Select(w => WaitView(r.St, w.s, w.WaitId)).ToList();
			});
		});
		On("GetAppointmentsBy", r =>
		{
			Settle(r.St);
			var from = r.D("StartDate") ?? DateTime.MinValue;
			var to = r.L("NumberOfDays") > 0 ? from.AddDays(r.L("NumberOfDays")) : DateTime.MaxValue;
			var who = r.L("CustomerId") != 0 ? r.L("CustomerId") : r.UserId;
			return Ok<BIAppointmentReturn>(x => x.Appointments = r.St.Appointments.Where(a => (a.CustomerId == who || a.EmployeeId == who) && a.CompanyId == r.CompanyId && a.AppointmentDate >= from.Date && a.AppointmentDate < to && (who == r.UserId || r.Acc.User.RoleId != 1)).Select(a => ApptView(r.St, a)).ToList());
		});
		On("GetAppointmentPhotos", r =>
		{
			var a = MyAppt(r);
			return a == null ? Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound") : ApptRet(r.St, a);
		});
		On("UpdateAppointment", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			if (a.StatusId > 2) return Fail<BIAppointmentReturn>("This appointment cannot be changed.", "Failure", "CannotReschedule");
			var date = (r.D("AppointmentDate") ?? a.AppointmentDate).Date;
			var start = r.T("StartTime") ?? a.StartTime;
			var end = r.T("EndTime") ?? start + (a.EndTime - a.StartTime);
			var staff = r.L("EmployeeId") != 0 ? r.L("EmployeeId") : a.EmployeeId;
			var q = r.St.Quotes.FirstOrDefault(x => x.QuoteId == r.L("QuoteId"));
			if (date + start <= DateTime.Now || !StaffFree(r.St, staff, date + start, date + end, a.AppointmentId, q?.QuoteId ?? 0))
				return Fail<BIAppointmentReturn>("The selected time is no longer available.", "Failure", "NoSlots");
			a.PreviousSettings = new BIAppointmentPrevValues { AppointmentDate = a.AppointmentDate, StartTime = a.StartTime, EndTime = a.EndTime };
			a.AppointmentDate = date; a.StartTime = start; a.EndTime = end; a.EmployeeId = staff;
			if (r.L("LocationId") != 0) a.LocationId = r.L("LocationId");
			// The appointment is priced and timed by its new quote from now on.
			if (q != null) { q.IsBooked = true; a.Quote = q; q.Items.ForEach(i => i.AppointmentId = a.AppointmentId); }
			r.St.Log(a.CustomerId, "Appointment", "Rescheduled " + a.ServiceName, $"{date:yyyy-MM-dd} {start:hh\\:mm}", a.AppointmentId, HistoryReferenceTypes.AppointmentEdit);
			return ApptRet(r.St, a);
		});
		On("CancelAppointment", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			if (a.StatusId > 2) return Fail<BIAppointmentReturn>("This appointment cannot be cancelled.");
			Cancel(r.St, a, r.UserId);
			return ApptRet(r.St, a);
		});
		On("RejectAppointment", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			Cancel(r.St, a, r.UserId);
			return ApptRet(r.St, a);
		});
		On("ApproveAppointment", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			if (a.StatusId != 1 && a.StatusId != 3) return Fail<BIAppointmentReturn>("This appointment is not waiting for approval.");
			SetStatus(a, 2);
			return ApptRet(r.St, a);
		});
		On("AppendAddOnToAppointment", r => ChangeAddOns(r, (have, asked) => have.Concat(asked).ToList()));
		On("RemoveAddOnFromAppointment", r => ChangeAddOns(r, (have, asked) => have.Where(h => !asked.Any(x => x.AddOnId == h.AddOnId)).ToList()));
		On("ChangeAppointmentAddOns", r => ChangeAddOns(r, (have, asked) => asked));
		On("UpdateAppointmentSubStatus", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReturn>("The appointment was not found.", "NotFound");
			if (r.Bo("Confirmed")) { a.ConfirmationReceived = true; a.ConfirmationReceivedOn = DateTime.Now; }
			if (r.Bo("Arrived")) { a.ArrivalReceived = true; a.ArrivalReceivedOn = DateTime.Now; }
			if (r.Bo("Cancelled") && a.StatusId <= 2) { a.CancellationReceived = true; a.CancellationReceivedOn = DateTime.Now; Cancel(r.St, a, r.UserId); }
			return ApptRet(r.St, a);
		});
		On("SubmitReview", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReviewReturn>("The appointment was not found.", "NotFound");
			if (r.St.Reviews.Any(x => x.AppointmentId == a.AppointmentId)) return Fail<BIAppointmentReviewReturn>("This appointment has already been reviewed.");
			var rev = new BIAppointmentReview { ReviewId = r.St.NextId(), AppointmentId = a.AppointmentId, Rating = r.M("Rating"), Comments = r.S("Comments"), CreatedOn = DateTime.Now, CreatedBy = r.Acc.User.FirstName, EmployeeId = a.EmployeeId, EmployeeName = a.EmployeeName, LocationId = a.LocationId, LocationName = a.LocationName, Service = r.St.ServiceById(a.ServiceId) };
			r.St.Reviews.Add(rev);
			a.IsReviewed = true;
			r.St.Log(r.UserId, "Review", "Reviewed " + a.ServiceName, $"{rev.Rating} stars", a.AppointmentId, HistoryReferenceTypes.Appointment);
			return Ok<BIAppointmentReviewReturn>(x => x.Reviews = new List<BIAppointmentReview> { rev });
		});
		On("SkipReview", r =>
		{
			var a = MyAppt(r);
			if (a == null) return Fail<BIAppointmentReviewReturn>("The appointment was not found.", "NotFound");
			a.ReviewSkipped = true;
			return Ok<BIAppointmentReviewReturn>(x => x.Reviews = new List<BIAppointmentReview>());
		});
	}
}
