// Backend stand-in: company, staff, services, classes and waiting lists, packages, lookups.
using Newtonsoft.Json;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	static T Copy<T>(T o) { return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(o), JsonIn); }

	static BIService ServiceView(Store st, BIService s, long pLocation = 0)
	{
		var v = Copy(s);
		v.CompanyId = st.Company.CompanyId;
		v.ServiceCategoryName = st.Categories.FirstOrDefault(c => c.ServiceCategoryId == s.ServiceCategoryId)?.ServiceCategoryName;
		v.Locations = st.Company.Locations.Where(l => s.LocationIds == null || s.LocationIds.Count == 0 || s.LocationIds.Contains(l.LocationId)).ToList();
		v.Employees = st.Staff.Where(m => m.ServiceIds.Contains(s.ServiceId) && (pLocation == 0 || m.Hours.Any(h => h.LocationId == pLocation))).Select(m => Copy(m.Employee).With(e =>
		{
			e.ServicePrice = s.Price; e.ServiceLength = s.LengthMins; e.CurrencySymbol = "$"; e.CurrencyCode = st.Company.Currency; e.AssignedToService = true;
			e.EmployeeLocations = st.Company.Locations.Where(l => m.Hours.Any(h => h.LocationId == l.LocationId)).ToList();
		})).ToList();
		if (!string.IsNullOrEmpty(s.InAppConsultationOption?.Option)) v.ConsultationEmployees = v.Employees;
		v.AddOnsAllowed = v.AddOns != null && v.AddOns.Count > 0;
		v.SpecialOptions ??= new BIServiceSpecialOptions { ServiceId = s.ServiceId };
		v.PackagesAvailableIn = st.Packages.Where(p => p.Services.Any(x => x.ServiceId == s.ServiceId)).ToList();
		return v;
	}

	static BIClassSchedule SessionView(Store st, ClassSession s, ClassDef c, long pUser)
	{
		var staff = st.StaffById(s.StaffId)?.Employee;
		var wait = s.Waiting.FirstOrDefault(w => w.UserId == pUser);
		return new BIClassSchedule
		{
			ClassScheduleMasterId = s.Id, ClassDateDisplay = s.Start.Date, StartTime = s.Start, EndTime = s.End, LocationId = s.LocationId, LocationName = st.LocationById(s.LocationId)?.LocationName,
			StaffId = s.StaffId, StaffFirstName = staff?.FirstName, StaffLastName = staff?.LastName, StaffName = staff?.FirstName + " " + staff?.LastName,
			NumberOfParticipants = s.Booked.Count, SpotsAvailable = Math.Max(0, c.Class.MaxParticipants - s.Booked.Count), IsFull = s.Booked.Count >= c.Class.MaxParticipants,
			CanAccomodateRequestedSpots = s.Booked.Count < c.Class.MaxParticipants, Deposit = c.Class.Deposit, IsWaitlistAllowed = c.Class.MaxWaitlist > 0, MaxWaitingList = c.Class.MaxWaitlist,
			CurrentWaitingList = s.Waiting.Count, IsOnWaitingList = wait.UserId != 0, WaitListId = wait.WaitId, IsBooked = s.Booked.Contains(pUser), IsComplete = s.End < DateTime.Now,
			Participants = s.Booked.Select(u => new BIClassParticipant { CustomerId = u, FirstName = st.AccountById(u)?.User.FirstName, LastName = st.AccountById(u)?.User.LastName }).ToList(),
			WaitingList = s.Waiting.Select((w, i) => new BIClassParticipant { CustomerId = w.UserId, WaitListId = w.WaitId, WaitListPosition = i + 1 }).ToList()
		};
	}

	static BIClass ClassView(Store st, ClassDef c, IEnumerable<ClassSession> pSessions, long pUser)
	{
		var v = Copy(c.Class);
		v.CompanyId = st.Company.CompanyId;
		v.Schedules = pSessions.Where(s => s.ClassId == c.Class.ClassId).OrderBy(s => s.Start).Select(s => SessionView(st, s, c, pUser)).ToList();
		v.LocationIds = c.Slots.Select(s => s.LocationId).Distinct().ToList();
		v.IsFull = v.Schedules.Count > 0 && v.Schedules.All(s => s.IsFull);
		v.IsWaitlistAvailable = c.Class.MaxWaitlist > 0;
		return v;
	}

	static BIClassWaitList WaitView(Store st, ClassSession s, long pWaitId)
	{
		var c = st.ClassById(s.ClassId).Class;
		var staff = st.StaffById(s.StaffId)?.Employee;
		return new BIClassWaitList
		{
			StartTime = s.Start, EndTime = s.End, LocationId = s.LocationId, LocationName = st.LocationById(s.LocationId)?.LocationName, StaffId = s.StaffId, StaffFirstName = staff?.FirstName, StaffLastName = staff?.LastName,
			StaffName = staff?.FirstName + " " + staff?.LastName, IsFull = s.Booked.Count >= c.MaxParticipants, NumberOfParticipants = s.Booked.Count, IsWaitlistAllowed = c.MaxWaitlist > 0, MaxWaitingList = c.MaxWaitlist,
			CurrentWaitingList = s.Waiting.Count, IsOnWaitList = true, WaitingListId = pWaitId, ClassId = c.ClassId, ClassName = c.ClassName, ShortDescription = c.ShortDesc, Description = c.LongDesc, Price = c.Price, LengthMin = c.LengthMin, ClassScheduleMasterId = s.Id
		};
	}

	/// <summary>The session a class request names: by id, or by class, staff, location and start.</summary>
	static ClassSession FindSession(Req r)
	{
		var id = r.L("ClassScheduleMasterId");
		if (id != 0) return r.St.Sessions.FirstOrDefault(s => s.Id == id);
		var at = r.D("ClassDateTime");
		return r.St.Sessions.FirstOrDefault(s => s.ClassId == r.L("ClassId") && (r.L("EmployeeId") == 0 || s.StaffId == r.L("EmployeeId")) && (r.L("LocationId") == 0 || s.LocationId == r.L("LocationId")) && at.HasValue && s.Start == at.Value);
	}

	static BIClassReturn OneClass(Req r, ClassSession s)
	{
		var c = r.St.ClassById(s.ClassId);
		return Ok<BIClassReturn>(x => x.Classes = new List<BIClass> { ClassView(r.St, c, new[] { s }, r.UserId) });
	}

	static BIPackage PackageView(Store st, BIPackage p)
	{
		var v = Copy(p);
		v.CompanyId = st.Company.CompanyId;
		v.AvailableLocations = st.Company.Locations;
		v.TotalServicesIncluded = p.Services.Sum(x => x.TotalIncluded);
		v.Tax = Math.Round(p.Price * st.Company.TaxPercent / 100m, 2);
		v.SubTotal = p.Price;
		v.Total = p.Price + v.Tax;
		return v;
	}

	static void MapCatalog()
	{
		On("GetCompanyProfile", r => Ok<BICompanyReturn>(x =>
		{
			x.Company = r.St.CompanyById(r.L("CompanyId")) ?? r.St.Company;
			x.IsAutomotive = x.Company.Industry == "Automotive";
			x.Company.HasMultipleLocations = r.St.Company.Locations.Count > 1;
			x.Company.HasMultipleStaff = r.St.Staff.Count > 1;
			x.Company.HasClasses = r.St.Classes.Count > 0;
			x.Company.HasServices = r.St.Services.Count > 0;
			x.Theme = r.St.Theme;
			x.Staff = r.St.Staff.Select(m => m.Employee).ToList();
		}));
		On("GetCompanyStaff", r => Ok<BICompanyReturn>(x => x.Staff = r.St.Staff.Select(m => Copy(m.Employee).With(e => { e.AssignedServices = r.St.Services.Where(s => m.ServiceIds.Contains(s.ServiceId)).ToList(); e.EmployeeLocations = r.St.Company.Locations.Where(l => m.Hours.Any(h => h.LocationId == l.LocationId)).ToList(); })).ToList()));
		Func<Req, object> customers = r => r.Acc.User.RoleId == 1 ? Fail<BIUserReturn>("Not allowed.", "Unauthorized")
			: Ok<BIUserReturn>(x => { x.Users = r.St.Accounts.Where(a => !a.Deleted && a.User.RoleId == 1).Select(a => a.User).ToList(); x.UsersCount = x.Users.Count; });
		On("GetCustomers", customers);
		On("GetCachedCustomersV2", customers);
		On("GetServices", r => Ok<BIServiceReturn>(x =>
		{
			x.Services = r.St.Services.Select(s => ServiceView(r.St, s)).ToList();
			x.Categories = r.St.Categories;
			x.Packages = r.St.Packages.Select(p => PackageView(r.St, p)).ToList();
		}));
		On("GetService", r =>
		{
			var s = r.St.ServiceById(r.L("ServiceId"));
			return s == null ? Fail<BIServiceReturn>("The service was not found.", "NotFound") : Ok<BIServiceReturn>(x => { x.Services = new List<BIService> { ServiceView(r.St, s, r.L("LocationId")).With(v => v.CanBeBooked = CanBook(r, s.ServiceId, s.PreRequisiteServices, s.InStoreConsultationOption, s.InStoreConsultationId, s.InAppConsultationOption?.Option)) }; x.Categories = r.St.Categories; });
		});
		On("GetLoyaltyTiers", r => Ok<BILoyaltyTierReturn>(x =>
		{
			x.Tiers = r.St.LoyaltyTiers;
			x.Services = r.St.Services.Where(s => s.LoyaltyPointsRewarded > 0 || s.LoyaltyPointsRequired > 0).Select(s => new BIServicePoints { ServiceId = s.ServiceId, ServiceName = s.ServiceName, ServicePoints = s.LoyaltyPointsRewarded }).ToList();
			x.ReferralPoints = 50;
		}));
		On("GetCountries", r => Ok<BICountryReturn>(x => x.Countries = r.St.Countries), false);
		On("GetTimeZones", r => Ok<BILookupReturn>(x => x.Lookups = r.St.TimeZones), false);
		On("GetGenders", r => Ok<BIGenderReturn>(x => x.Genders = r.St.Genders.Where(g => g.Active).ToList()));
		On("GetAllGenders", r => Ok<BIGenderReturn>(x => x.Genders = r.St.Genders));
		On("GetClassesLocations", r => Ok<BIClassLocationReturn>(x => x.Locations = r.St.Company.Locations.Where(l => r.St.Classes.Any(c => c.Slots.Any(s => s.LocationId == l.LocationId))).ToList()));
		On("GetClasses", r =>
		{
			var from = (r.D("StartDate") ?? DateTime.Today).Date;
			var to = from.AddDays(r.L("NumberOfDays") > 0 ? r.L("NumberOfDays") : 7);
			var sessions = r.St.Sessions.Where(s => s.Start >= from && s.Start < to && s.Start > DateTime.Now && (r.L("LocationId") == 0 || s.LocationId == r.L("LocationId"))).ToList();
			return Ok<BIClassReturn>(x => x.Classes = r.St.Classes.Where(c => sessions.Any(s => s.ClassId == c.Class.ClassId)).Select(c => ClassView(r.St, c, sessions, r.UserId)).ToList());
		});
		On("GetClass", r =>
		{
			var c = r.St.ClassById(r.L("ClassId"));
			if (c == null) return Fail<BIClassReturn>("The class was not found.", "NotFound");
			var id = r.L("ClassScheduleMasterId");
			var date = r.D("ClassDate");
			var start = r.T("StartTime");
			var sessions = r.St.Sessions.Where(s => s.ClassId == c.Class.ClassId && (id != 0 ? s.Id == id : s.Start > DateTime.Now
				&& (r.L("LocationId") == 0 || s.LocationId == r.L("LocationId")) && (r.L("EmployeeId") == 0 || s.StaffId == r.L("EmployeeId"))
				&& (date == null || s.Start.Date == date.Value.Date) && (start == null || s.Start.TimeOfDay == start.Value))).ToList();
			return Ok<BIClassReturn>(x => x.Classes = new List<BIClass> { ClassView(r.St, c, sessions, r.UserId).With(v => v.CanBeBooked = CanBook(r, c.Class.ClassId, c.Class.PreRequisiteServices, c.Class.InStoreConsultationOption, c.Class.InStoreConsultationId, c.Class.InAppConsultationOption?.Option)) });
		});
		On("JoinWaitingList", r =>
		{
			var s = FindSession(r);
			if (s == null) return Fail<BIClassReturn>("The class was not found.", "NotFound");
			var c = r.St.ClassById(s.ClassId).Class;
			if (s.Booked.Contains(r.UserId) || s.Waiting.Any(w => w.UserId == r.UserId)) return Fail<BIClassReturn>("You are already on this class.");
			if (s.Waiting.Count >= c.MaxWaitlist) return Fail<BIClassReturn>("The waiting list is full.");
			s.Waiting.Add((r.St.NextId(), r.UserId));
			r.St.Log(r.UserId, "Class", "Joined the waiting list", c.ClassName, s.Id, "Class");
			return OneClass(r, s);
		});
		On("LeaveWaitingList", r =>
		{
			var s = r.St.Sessions.FirstOrDefault(x => x.Waiting.Any(w => w.WaitId == r.L("WaitListId") && w.UserId == r.UserId)) ?? FindSession(r);
			if (s == null || s.Waiting.RemoveAll(w => w.UserId == r.UserId) == 0) return Fail<BIClassReturn>("You are not on this waiting list.", "NotFound");
			return OneClass(r, s);
		});
		On("GetPackages", r => Ok<BIPackageReturn>(x => { x.Packages = r.St.Packages.Select(p => PackageView(r.St, p)).ToList(); x.Categories = r.St.Categories; }));
		On("GetPackage", r =>
		{
			var p = r.St.Packages.FirstOrDefault(x => x.PackageId == r.L("PackageId"));
			return p == null ? Fail<BIPackageReturn>("The package was not found.", "NotFound") : Ok<BIPackageReturn>(x => { x.Packages = new List<BIPackage> { PackageView(r.St, p) }; x.FormList = new List<string>(); });
		});
		// The logged-out landing reads the same lists without a session.
		foreach (var m in new[] { "GetServices", "GetPackages", "GetClasses" }) On(m + "UA", mHandlers[m].Fn, false);
		On("GetMyPackages", r => Ok<BIPackageReturn>(x => x.Packages = r.St.Purchases.Where(p => p.UserId == (r.L("CustomerId") != 0 ? r.L("CustomerId") : r.UserId)).ToList()));
		On("GetMyPackage", r =>
		{
			var p = r.St.Purchases.FirstOrDefault(x => x.PackagePurchaseId == r.L("PackagePurchaseId") && x.UserId == r.UserId);
			return p == null ? Fail<BIPackageReturn>("The package was not found.", "NotFound") : Ok<BIPackageReturn>(x => x.Packages = new List<BIPackage> { p });
		});
		On("CheckPromoCode", r =>
		{
			var d = r.St.PromoCodes.FirstOrDefault(x => string.Equals(x.DiscountCode, r.S("DiscountCode"), StringComparison.OrdinalIgnoreCase));
			if (d == null) return Fail<BIServiceDiscountReturn>("The promo code is not valid.", "NotFound");
			var price = r.St.ServiceById(r.L("ServiceId"))?.Price ?? r.St.ClassById(r.L("ServiceId"))?.Class.Price ?? r.St.Packages.FirstOrDefault(p => p.PackageId == r.L("PackageId"))?.Price ?? 0;
			var v = Copy(d);
			v.DiscountAmount = d.DiscountType == "%" ? Math.Round(price * d.DiscountAmount / 100m, 2) : Math.Min(price, d.DiscountAmount);
			v.DiscountedPriceNoTax = price - v.DiscountAmount;
			v.DiscountedTaxAmount = Math.Round(v.DiscountedPriceNoTax * r.St.Company.TaxPercent / 100m, 2);
			v.DiscountedTotalPrice = v.DiscountedPriceNoTax + v.DiscountedTaxAmount;
			return Ok<BIServiceDiscountReturn>(x => x.Discount = v);
		});
	}
}
