// Backend stand-in: sign-in, registration, activation, recovery and profile endpoints.
using Newtonsoft.Json.Linq;
using TelleLio.Models.Models;

namespace Server;

public static partial class Api
{
	static string NewCode(int pDigits = 6) { return Random.Shared.Next((int)Math.Pow(10, pDigits - 1), (int)Math.Pow(10, pDigits)).ToString(); }
	/// <summary>The digits of a phone number, so a masked "(416) 555-0100" matches "4165550100".</summary>
	static string Digits(string pPhone) { return new string((pPhone ?? "").Where(char.IsDigit).ToArray()); }

	/// <summary>Copies the profile fields present in the body onto the user; identity fields stay.</summary>
	static void CopyProfile(Req r, BIUser u)
	{
		var skip = new[] { "UserId", "CompanyId", "RoleId", "UserName", "LoyaltyPoints", "PaymentMethods", "Active", "Allergies" };
		foreach (var p in typeof(BIUser).GetProperties().Where(p => p.CanWrite && !skip.Contains(p.Name)))
		{
			var t = r[p.Name];
			if (t != null && t.Type != JTokenType.Null)
				p.SetValue(u, t.ToObject(p.PropertyType, Newtonsoft.Json.JsonSerializer.Create(JsonIn)));
		}
		// The request sends the allergies as BIAllergy entries; the profile holds them as UserAllergies.
		if (r.O<List<BIAllergy>>("Allergies") is { } allergies) { u.UserAllergies = allergies; u.Allergies = allergies.Select(x => x.AllergyDesc).ToList(); }
		// The request sends the address as flat fields; the profile holds it as Address, whose id the app keys it on.
		if (r["City"] != null || r["Address1"] != null)
		{
			u.Address ??= new BIAddress();
			(u.Address.Address1, u.Address.Address2, u.Address.Address3, u.Address.City, u.Address.CountryCode, u.Address.ProvinceCode, u.Address.PostalCode) = (r.S("Address1"), r.S("Address2"), r.S("Address3"), r.S("City"), r.S("Country"), r.S("State"), r.S("Zip"));
			if (u.Address.AddressId == 0) u.Address.AddressId = r.St.NextId();
		}
		if (r.S("Phone") != null) u.PhoneNumber = r.S("Phone");
		if (r.D("BirthDate") != null) u.Birthday = r.D("BirthDate");
		u.LastUpdate = DateTime.Now;
	}

	public static BIUser Profile(Store st, Account a)
	{
		var u = a.User;
		u.PaymentMethods = st.Cards.TryGetValue(u.UserId, out var c) ? c : new List<BIUserPayment>();
		u.NumberOfPaymentMethods = u.PaymentMethods.Count;
		u.TotalActivePackages = st.Purchases.Count(x => x.UserId == u.UserId && !x.IsExpired);
		u.HasPurchasedPackages = u.TotalActivePackages > 0;
		var forms = st.CustomerForms.Where(x => x.Ext.CustomerId == u.UserId).ToList();
		u.NumberOfForms = forms.Count;
		u.NumberOfCompletedForms = forms.Count(x => x.Ext.Status == "Submitted");
		u.HasForms = forms.Count > 0;
		u.TotalBookings = st.Appointments.Count(x => x.CustomerId == u.UserId);
		u.LoyaltyLevel = st.LoyaltyTiers.FirstOrDefault(x => u.LoyaltyPoints >= x.PointsMin && u.LoyaltyPoints <= x.PointsMax)?.Name;
		u.Active = true;
		return u;
	}

	static BIUserReturn UserRet(Store st, Account a) { return Ok<BIUserReturn>(x => { x.Users = new List<BIUser> { Profile(st, a) }; x.UsersCount = 1; }); }

	static void MapAccount()
	{
		On("Login", r =>
		{
			var a = r.St.AccountByName(r.S("UserName"));
			var company = r.L("CompanyId");
			if (a == null || a.PasswordHash != r.S("Password") || (company != 0 && !a.CompanyIds.Contains(company)))
				return Fail<SvcReturn>("The user name or password is incorrect.");
			if (!a.Activated)
				return Fail<SvcReturn>("The account is not activated.", "NotActivated");
			var token = Guid.NewGuid().ToString("N");
			r.St.Tokens[token] = (a.User.UserId, DateTime.Now + r.St.SessionLifetime);
			a.DeviceId = r.S("DeviceId");
			r.Acc = a;
			r.Http.Response.Headers["Token"] = token;
			r.Http.Response.Headers["tok_user"] = a.User.UserId.ToString();
			Info($"login {a.User.UserName} (user {a.User.UserId})");
			return Ok<SvcReturn>(x => { x.Token = token; x.UserId = a.User.UserId; });
		}, false);
		On("Logout", r =>
		{
			// The session ends at the business logged out of; the user's accounts at other businesses share the token.
			r.St.SignedOut.Add((r.Http.Request.Headers["Token"].ToString(), r.L("CompanyId")));
			return Ok<SvcReturn>();
		}, false);
		On("GetCompaniesByNameOrId", r =>
		{
			var text = r.S("SearchText") ?? "";
			var list = new JArray();
			foreach (var c in r.St.Businesses.Prepend(r.St.Company))
				if (text == "" || c.CompanyName.Contains(text, StringComparison.OrdinalIgnoreCase) || c.CompanyId.ToString() == text)
					list.Add(new JObject { ["CompanyId"] = c.CompanyId, ["Id"] = c.CompanyId, ["CompanyName"] = c.CompanyName, ["Name"] = c.CompanyName, ["Address1"] = c.Address?.Address1, ["Location"] = c.Address?.City, ["Country"] = c.Address?.Country, ["Distance"] = 0.0 });
			return list;
		}, false);
		On("ForgotPwd", r =>
		{
			var a = r.St.AccountByName(r.S("UserName") ?? r.S("PhoneNumber"));
			if (a == null)
				return Fail<SvcReturn>("No account was found.", "NotFound");
			a.RecoveryCode = NewCode();
			Info($"password reset code for {a.User.UserName}: {a.RecoveryCode}");
			return Ok<SvcReturn>(x => x.Message = "A reset link has been sent.");
		}, false);
		On("ChangePwd", r =>
		{
			if (r.Acc.PasswordHash != r.S("OldPassword"))
				return Fail<SvcReturn>("The current password is incorrect.");
			r.Acc.PasswordHash = r.S("NewPassword");
			return Ok<SvcReturn>();
		});
		On("Register", r =>
		{
			var name = r.S("UserName") ?? r.S("Email");
			var phone = r.S("Phone") ?? r.S("PhoneNumber");
			if (string.IsNullOrWhiteSpace(name) || string.IsNullOrEmpty(r.S("Password")))
				return Fail<SvcReturn>("A user name and a password are required.");
			if (r.St.AccountByName(name) != null)
				return Fail<SvcReturn>("An account with this email already exists.", "Failure", "AccountAlreadyExists").With(x => x.AdditionalData = "Email");
			if (!string.IsNullOrEmpty(phone) && r.St.Accounts.Any(x => !x.Deleted && Digits(x.User.PhoneNumber) == Digits(phone)))
				return Fail<SvcReturn>("An account with this phone number already exists.", "Failure", "AccountAlreadyExists").With(x => x.AdditionalData = "PhoneNumber");
			var company = r.CompanyId;
			var a = new Account { PasswordHash = r.S("Password"), Activated = false, ActivationCode = NewCode(4), CompanyIds = { company } };
			a.User = new BIUser { UserId = r.St.NextId(), CompanyId = company, RoleId = 1, UserName = name, ReferralCode = "REF" + Random.Shared.Next(10000, 99999) };
			CopyProfile(r, a.User);
			a.User.PhoneNumber = phone;
			r.St.Accounts.Add(a);
			r.St.AssignForms(a.User.UserId);
			Info($"activation code for {name}: {a.ActivationCode}");
			return Ok<SvcReturn>(x => x.UserId = a.User.UserId);
		}, false);
		On("Activate", r =>
		{
			var a = r.St.AccountByName(r.S("UserName"));
			if (a == null || a.PasswordHash != r.S("Password"))
				return Fail<SvcReturn>("The user name or password is incorrect.");
			if (a.Activated)
				return Ok<SvcReturn>();
			if (a.ActivationCode != r.L("Token").ToString())
				return Fail<SvcReturn>("The activation code is not valid.");
			a.Activated = true;
			r.St.Log(a.User.UserId, "Account", "Account activated", "Welcome to " + r.St.Company.CompanyName);
			return Ok<SvcReturn>();
		}, false);
		On("ResendActivation", r =>
		{
			var a = r.St.AccountByName(r.S("UserName"));
			if (a == null || a.PasswordHash != r.S("Password"))
				return Fail<SvcReturn>("The user name or password is incorrect.");
			a.ActivationCode = NewCode(4);
			Info($"activation code for {a.User.UserName}: {a.ActivationCode}");
			return Ok<SvcReturn>();
		}, false);
		On("UpdateDeviceId", r => { r.Acc.DeviceId = r.Http.Request.Headers["Device"].ToString(); return Ok<SvcReturn>(); });
		On("ValidateForGenericApp", r =>
		{
			var c = r.St.CompanyById(r.L("CompanyId"));
			return c != null
				? new BICompanyGenericReturn { CompanyId = c.CompanyId, CompanyName = c.CompanyName, Country = c.Address?.Country, CanRegister = true }
				: new BICompanyGenericReturn();
		}, false);
		On("GetMyProfile", r => UserRet(r.St, r.Acc));
		On("UpdateMyProfile", r =>
		{
			CopyProfile(r, r.Acc.User);
			r.St.Log(r.UserId, "Profile", "Profile updated", "");
			return UserRet(r.St, r.Acc);
		});
		On("GetProfilePhotoFor", r =>
		{
			var id = r.L("TargetUserId");
			var photo = r.St.AccountById(id)?.User.Photo ?? r.St.StaffById(id)?.Employee.Photo64;
			return Ok<BIUserReturn>(x => x.Users = new List<BIUser> { new BIUser { UserId = id, Photo = photo, HasProfilePhoto = photo != null } });
		});
		On("DeleteProfile", r =>
		{
			// The profile goes at the business asked for; the user's accounts at other businesses stay signed in.
			r.Acc.CompanyIds.Remove(r.L("CompanyId"));
			r.Acc.Deleted = r.Acc.CompanyIds.Count == 0;
			r.St.SignedOut.Add((r.Http.Request.Headers["Token"].ToString(), r.L("CompanyId")));
			Info($"profile deleted at {r.L("CompanyId")}: {r.Acc.User.UserName} ({r.S("Reason")})");
			return Ok<BIUserReturn>(x => x.Users = new List<BIUser>());
		});
		On("CheckVersion", r => Ok<BICheckVersionReturn>(x => x.AppLinks = r.St.Company.AppLinks), false);
		Func<Req, object> recover = r =>
		{
			var a = r.St.Accounts.FirstOrDefault(x => !x.Deleted && (string.Equals(x.User.Email, r.S("Email"), StringComparison.OrdinalIgnoreCase) || (!string.IsNullOrEmpty(r.S("Phone")) && Digits(x.User.PhoneNumber) == Digits(r.S("Phone")))));
			if (a == null)
				return Fail<SvcReturn>("No account was found.", "NotFound");
			a.RecoveryCode = NewCode();
			Info($"recovery code for {a.User.UserName}: {a.RecoveryCode}");
			return Ok<SvcReturn>();
		};
		On("RecoverAccountCodeBySMS", recover, false);
		On("RecoverAccountCodeByEmail", recover, false);
		On("VerifyRecoverAccountCode", r =>
		{
			var a = r.St.Accounts.FirstOrDefault(x => !x.Deleted && x.RecoveryCode != null && x.RecoveryCode == r.S("Token"));
			return a == null ? Fail<BIUserReturn>("The code is not valid.") : Ok<BIUserReturn>(x => x.Users = new List<BIUser> { a.User });
		}, false);
		On("UpdateRecoveredAccount", r =>
		{
			var a = r.St.AccountById(r.L("UserId"));
			if (a == null || a.RecoveryCode == null || a.RecoveryCode != r.S("RecoveryToken"))
				return Fail<SvcReturn>("The recovery code is not valid.");
			if (r.St.Accounts.Any(x => x != a && !x.Deleted && string.Equals(x.User.UserName, r.S("UserName"), StringComparison.OrdinalIgnoreCase)))
				return Fail<SvcReturn>("This user name is taken.", "Failure", "AccountAlreadyExists");
			a.User.UserName = r.S("UserName") ?? a.User.UserName;
			a.User.Email = r.S("Email") ?? a.User.Email;
			a.User.PhoneNumber = r.S("Phone") ?? a.User.PhoneNumber;
			a.User.CountryCode = r.S("CountryCode") ?? a.User.CountryCode;
			if (!string.IsNullOrEmpty(r.S("NewPassword"))) a.PasswordHash = r.S("NewPassword");
			a.RecoveryCode = null;
			a.Activated = true;
			return Ok<SvcReturn>();
		}, false);
		On("RegisterGeneric", r =>
		{
			if (r.St.CompanyById(r.L("NewCompanyId")) == null)
				return Fail<SvcReturn>("The business was not found.", "NotFound");
			if (r.Acc.CompanyIds.Contains(r.L("NewCompanyId")))
				return Fail<SvcReturn>("You already have an account at this business.", "Failure", "AccountAlreadyExists").With(x => x.FoundUserName = r.Acc.User.UserName);
			r.Acc.CompanyIds.Add(r.L("NewCompanyId"));
			return Ok<SvcReturn>();
		});
		On("LinkAccounts", r =>
		{
			var other = r.St.AccountByName(r.S("LinkUserName"));
			if (other == null || other.PasswordHash != r.S("LinkPassword"))
				return Fail<SvcReturn>("The user name or password is incorrect.", "Unauthorized");
			if (!other.CompanyIds.Contains(r.L("LinkCompanyId")))
				return Fail<SvcReturn>("The account does not belong to this business.", "NotFound");
			return Ok<SvcReturn>(x => x.FoundUserName = other.User.UserName);
		});
		On("GetGenericCounts", r => Ok<BIGenericCountReturn>(x => x.GenericCounts = r.Acc.CompanyIds.Select(c => new BIGenericCount
		{
			CompanyId = c,
			OpenAppointmentCount = r.St.Appointments.Count(a => a.CustomerId == r.UserId && a.CompanyId == c && a.AppointmentDate >= DateTime.Today && a.StatusId <= 2),
			UnreadChatCount = UnreadFor(r.St, r.UserId, null)
		}).ToList()));
	}

	static T With<T>(this T t, Action<T> f) { f(t); return t; }
}
