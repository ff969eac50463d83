// The in-memory data of the backend stand-in: seeded from seed.json, changed by the endpoints.
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TelleLio.Models.Models;

namespace Server;

/// <summary>A signed-up user with what the server keeps about them.</summary>
public class Account
{
	public BIUser User { get; set; }
	public string Password { get; set; }
	public string PasswordHash { get; set; }
	public bool Activated { get; set; } = true;
	public string ActivationCode { get; set; }
	public string RecoveryCode { get; set; }
	public string DeviceId { get; set; }
	public bool Deleted { get; set; }
	public List<long> CompanyIds { get; set; } = new List<long>();
}

/// <summary>Working hours of a staff member at one location.</summary>
public class WorkHours
{
	public long LocationId { get; set; }
	public List<int> Days { get; set; } = new List<int>();
	public TimeSpan Start { get; set; }
	public TimeSpan End { get; set; }
}

public class StaffMember
{
	public BIEmployee Employee { get; set; }
	public List<long> ServiceIds { get; set; } = new List<long>();
	public List<WorkHours> Hours { get; set; } = new List<WorkHours>();
}

/// <summary>A weekly class slot from the seed; the store turns it into dated schedules.</summary>
public class ClassSlot
{
	public List<int> Days { get; set; } = new List<int>();
	public TimeSpan Start { get; set; }
	public long StaffId { get; set; }
	public long LocationId { get; set; }
}

public class ClassDef
{
	public BIClass Class { get; set; }
	public List<ClassSlot> Slots { get; set; } = new List<ClassSlot>();
}

/// <summary>One dated class session and who is booked or waiting.</summary>
public class ClassSession
{
	public long Id { get; set; }
	public long ClassId { get; set; }
	public long StaffId { get; set; }
	public long LocationId { get; set; }
	public DateTime Start { get; set; }
	public DateTime End { get; set; }
	public List<long> Booked { get; set; } = new List<long>();
	public List<(long WaitId, long UserId)> Waiting { get; set; } = new List<(long, long)>();
}

/// <summary>A card, PayPal, gratuity or post charge attempt.</summary>
public class Charge
{
	public long Id { get; set; }
	public string Kind { get; set; }
	public long RefId { get; set; }
	public long UserId { get; set; }
	public decimal Amount { get; set; }
	public long PaymentType { get; set; }
	public bool Paid { get; set; }
	public DateTime On { get; set; }
}

public class CustomerForm
{
	public BIFormExt Ext { get; set; }
	public BIFormData Data { get; set; }
	public List<BIFormAnswerImage> Images { get; set; } = new List<BIFormAnswerImage>();
}

public class Store
{
	public readonly object Sync = new object();
	long mNextId = 10000;
	public long NextId() { return Interlocked.Increment(ref mNextId); }

	/// <summary>While false (the default) every charge is declined; only a test's own code sets it.</summary>
	public bool ChargesPaid { get; set; }
	public string MinAppVersion { get; set; } = "0";
	public TimeSpan SessionLifetime { get; set; } = TimeSpan.FromHours(12);
	public string BaseUrl { get; set; } = "";

	public BICompany Company { get; set; }
	/// <summary>Other businesses the company search finds; each serves the company's catalogue under its own id and name.</summary>
	public List<BICompany> Businesses { get; set; } = new List<BICompany>();
	public BITheme Theme { get; set; }
	public List<StaffMember> Staff { get; set; } = new List<StaffMember>();
	public List<BIServiceCategory> Categories { get; set; } = new List<BIServiceCategory>();
	public List<BIService> Services { get; set; } = new List<BIService>();
	public List<ClassDef> Classes { get; set; } = new List<ClassDef>();
	public List<BIPackage> Packages { get; set; } = new List<BIPackage>();
	public List<BIForm> Forms { get; set; } = new List<BIForm>();
	public List<BIPost> Posts { get; set; } = new List<BIPost>();
	public List<BILoyaltyTier> LoyaltyTiers { get; set; } = new List<BILoyaltyTier>();
	public List<BICountry> Countries { get; set; } = new List<BICountry>();
	public List<BILookup> TimeZones { get; set; } = new List<BILookup>();
	public List<BIGender> Genders { get; set; } = new List<BIGender>();
	public List<BIServiceDiscount> PromoCodes { get; set; } = new List<BIServiceDiscount>();
	public List<Account> Accounts { get; set; } = new List<Account>();
	/// <summary>The RO number of each customer's car under repair at an automotive business (Industry "Automotive").</summary>
	public Dictionary<long, decimal> RepairOrders { get; set; } = new Dictionary<long, decimal>();
	/// <summary>The business whose registration asks the sign-up forms (FormType "Signup"); they are no customer forms.</summary>
	public long SignupCompanyId { get; set; }

	[JsonIgnore] public List<ClassSession> Sessions { get; } = new List<ClassSession>();
	[JsonIgnore] public Dictionary<string, (long UserId, DateTime Expires)> Tokens { get; } = new Dictionary<string, (long, DateTime)>();
	/// <summary>Sessions ended at one business: the device keeps one token for the user's accounts at several businesses.</summary>
	[JsonIgnore] public HashSet<(string Token, long CompanyId)> SignedOut { get; } = new HashSet<(string, long)>();
	/// <summary>The seeded appointments; each one's date is AppointmentDays (days from today) away.</summary>
	public List<BIAppointment> Appointments { get; } = new List<BIAppointment>();
	public Dictionary<long, int> AppointmentDays { get; set; } = new Dictionary<long, int>();
	[JsonIgnore] public List<BIQuote> Quotes { get; } = new List<BIQuote>();
	[JsonIgnore] public Dictionary<long, long> QuoteOwners { get; } = new Dictionary<long, long>();
	/// <summary>The quantity asked for each quote item (the item itself has no field for it).</summary>
	[JsonIgnore] public Dictionary<long, int> QuoteQty { get; } = new Dictionary<long, int>();
	[JsonIgnore] public List<BIPackage> Purchases { get; } = new List<BIPackage>();
	[JsonIgnore] public List<Charge> Charges { get; } = new List<Charge>();
	[JsonIgnore] public Dictionary<long, List<BIUserPayment>> Cards { get; } = new Dictionary<long, List<BIUserPayment>>();
	[JsonIgnore] public List<CustomerForm> CustomerForms { get; } = new List<CustomerForm>();
	[JsonIgnore] public List<BIAppointmentReview> Reviews { get; } = new List<BIAppointmentReview>();
	[JsonIgnore] public List<BIServiceConsultation> Consultations { get; } = new List<BIServiceConsultation>();
	[JsonIgnore] public Dictionary<long, List<BIActivityHistory>> History { get; } = new Dictionary<long, List<BIActivityHistory>>();
	[JsonIgnore] public List<BIChat> Chats { get; } = new List<BIChat>();
	[JsonIgnore] public Dictionary<string, List<string>> Photos { get; } = new Dictionary<string, List<string>>();
	[JsonIgnore] public List<(long UserId, long PostId)> PostPurchases { get; } = new List<(long, long)>();
	[JsonIgnore] public List<string> Feedback { get; } = new List<string>();
	[JsonIgnore] public List<string> CaptchaTokens { get; } = new List<string>();
	[JsonIgnore] public Dictionary<string, DateTime> LastRead { get; } = new Dictionary<string, DateTime>();
	[JsonIgnore] public Dictionary<(long UserId, long CouponId), int> CouponUses { get; } = new Dictionary<(long, long), int>();

	public static string Hash(string pClear)
	{
		return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(pClear))).ToLowerInvariant();
	}

	public static Store Load(string pFile, string pBaseUrl)
	{
		var store = JsonConvert.DeserializeObject<Store>(File.ReadAllText(pFile), Api.JsonIn);
		store.BaseUrl = pBaseUrl;
		foreach (var acc in store.Accounts)
		{
			acc.PasswordHash ??= Hash(acc.Password ?? "");
			acc.Password = null;
			if (acc.CompanyIds.Count == 0)
				acc.CompanyIds.Add(store.Company.CompanyId);
		}
		foreach (var s in store.Staff)
			s.Employee.CompanyId = store.Company.CompanyId;
		foreach (var a in store.Appointments)
			(a.AppointmentDate, a.AppointmentGuid, a.CreatedOn, a.CancellationOptions) = (DateTime.Today.AddDays(store.AppointmentDays.GetValueOrDefault(a.AppointmentId)), Guid.NewGuid(), DateTime.Now, store.ServiceById(a.ServiceId)?.CancellationOptions);
		store.BuildSessions(DateTime.Today);
		foreach (var acc in store.Accounts.Where(x => x.User.RoleId == 1))
			store.AssignForms(acc.User.UserId);
		return store;
	}

	/// <summary>Dates the weekly class slots for four weeks from pFrom.</summary>
	void BuildSessions(DateTime pFrom)
	{
		for (int d = 0; d < 28; d++)
		{
			var day = pFrom.AddDays(d);
			foreach (var c in Classes)
			{
				foreach (var slot in c.Slots.Where(x => x.Days.Contains((int)day.DayOfWeek)))
				{
					var start = day + slot.Start;
					Sessions.Add(new ClassSession { Id = NextId(), ClassId = c.Class.ClassId, StaffId = slot.StaffId, LocationId = slot.LocationId, Start = start, End = start.AddMinutes(c.Class.LengthMin) });
				}
			}
		}
	}

	/// <summary>Gives a customer an open copy of every company form but the sign-up forms. The answers' status is in the form's
	/// words (Required, Inprocess, Complete, Expired), the tracking entry's in FormExtAnswerStatus (Created, Started, Submitted).</summary>
	public void AssignForms(long pUserId)
	{
		foreach (var form in Forms.Where(f => f.FormType != "Signup"))
		{
			var dataId = NextId();
			var guid = Guid.NewGuid().ToString("N");
			var data = new BIFormData { Id = dataId, UserId = pUserId, CreateDate = DateTime.Now, Status = "Required", Content = JsonConvert.DeserializeObject<List<BIFormContent>>(JsonConvert.SerializeObject(form.FormData.FirstOrDefault()?.Content ?? new List<BIFormContent>())) };
			data.Content.ForEach(q => q.AnswerId = NextId());
			var ext = new BIFormExt { CompanyId = Company.CompanyId, CustomerId = pUserId, TrackingId = dataId, FormId = form.FormId, FormGuid = guid, AnswerId = dataId, AnswerGuid = guid, ViewerUrl = BaseUrl + "portal/form?guid=" + guid, InitiatedOn = DateTime.Now, Status = "Created", FormDescription = form.FormName, CanFill = true, CanViewForm = true, IsVisibile = true };
			CustomerForms.Add(new CustomerForm { Ext = ext, Data = data });
		}
	}

	public Account AccountById(long pUserId) { return Accounts.FirstOrDefault(x => x.User.UserId == pUserId && !x.Deleted); }

	public Account AccountByName(string pName)
	{
		return Accounts.FirstOrDefault(x => !x.Deleted && (string.Equals(x.User.UserName, pName, StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(x.User.PhoneNumber) && x.User.PhoneNumber == pName)));
	}

	public StaffMember StaffById(long pId) { return Staff.FirstOrDefault(x => x.Employee.EmployeeId == pId); }
	public BIService ServiceById(long pId) { return Services.FirstOrDefault(x => x.ServiceId == pId); }
	public BICompany CompanyById(long pId)
	{
		var b = Businesses.FirstOrDefault(x => x.CompanyId == pId);
		if (b == null)
			return pId == Company.CompanyId ? Company : null;
		var c = JsonConvert.DeserializeObject<BICompany>(JsonConvert.SerializeObject(Company));
		(c.CompanyId, c.CompanyName, c.Address, c.Industry) = (b.CompanyId, b.CompanyName, b.Address, b.Industry ?? c.Industry);
		return c;
	}
	public BICompanyLocation LocationById(long pId) { return Company.Locations.FirstOrDefault(x => x.LocationId == pId); }
	public ClassDef ClassById(long pId) { return Classes.FirstOrDefault(x => x.Class.ClassId == pId); }

	/// <summary>Records a charge; it is paid only while ChargesPaid is set.</summary>
	public Charge AddCharge(string pKind, long pRefId, long pUserId, decimal pAmount, long pPaymentType)
	{
		var c = new Charge { Id = NextId(), Kind = pKind, RefId = pRefId, UserId = pUserId, Amount = pAmount, PaymentType = pPaymentType, Paid = ChargesPaid, On = DateTime.Now };
		Charges.Add(c);
		return c;
	}

	public void Log(long pUserId, string pType, string pName, string pDescription, long pRefId = 0, string pRefType = null)
	{
		if (!History.TryGetValue(pUserId, out var list))
			History[pUserId] = list = new List<BIActivityHistory>();
		list.Insert(0, new BIActivityHistory { ActivityId = NextId(), UserId = pUserId, CompanyId = Company.CompanyId, ActivityType = pType, Name = pName, Description = pDescription, ReferenceId = pRefId, ReferenceType = pRefType, Date = DateTime.Now });
	}
}
