/*
 * Drives the app's login, landing, registration, activation, version check, password reset and
 * account recovery screens through AndroidHost, and checks each result against the fixture
 * server's in-memory Store. Each test starts from a known screen through Steps.LogOut or
 * FillRegistration, which launch the app and log out of every account first. Registrations use
 * fresh random emails and phone numbers, so repeated runs do not reuse a taken address.
 * OutOfDateVersionOpensUpdatePrompt changes the Store's MinAppVersion and restores it in a finally
 * block.
 */
using System;
using System.Linq;
using Android.Host;
using BookItCore.AppLocalization;
using Server;
using TelleLio.Models.Models;
using TelleLio.AndroidNS;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>
	/// xUnit runs test classes in the same collection one at a time and gives them one shared
	/// AppFixture, so these tests never drive the single app or Store at the same moment.
	/// </summary>
	[Collection("app")]
	public class SignInTests
	{
		readonly AppFixture mFixture;

		public SignInTests(AppFixture pFixture) { mFixture = pFixture; }

		[Fact]
		public void StartEndsOnLoginScreen()
		{
			Steps.LogOut();
			Assert.IsType<LoginActivity>(AndroidHost.Current);
			var screen = AndroidHost.Screen();
			Assert.Contains("et_username", screen);
			Assert.Contains("et_password", screen);
			Assert.Contains("login_btn_register \"register\"", screen);
			// Under it, the landing lists the business's services, packages and classes (read without a login).
			AndroidHost.Back();
			// The landing list fills in after it loads, so the test waits for all three sections
			// before reading their titles.
			Steps.WaitFor("lvItems items=3");
			Assert.Contains("tv_serviceNameSection \"" + Labels.common_browseOurPackages + "\"", AndroidHost.Screen());
			// Opened, the packages section lists each package with its price.
			AndroidHost.Tap("ll_section#2");
			Steps.WaitFor("tv_serviceName \"Haircut 5-pack\"");
			Assert.Contains("tv_servicePrice \"$180.00\"", AndroidHost.Screen());
		}

		[Fact]
		public void LogInOpensHome()
		{
			Steps.LogIn();
			Assert.Equal("jane@example.com", BookItApp.Auth.UserName);
			Steps.LogOut();
			Assert.IsType<LoginActivity>(AndroidHost.Current);
		}

		/// <summary>
		/// Takes Store.Sync so the read does not overlap the server's changes; it returns null when
		/// no account has that name, which RegisterShowsPasswordRuleMessages relies on.
		/// </summary>
		Account Account(string pUser) { lock (mFixture.Server.Store.Sync) { return mFixture.Server.Store.AccountByName(pUser); } }

		/// Logs out, opens registration from the login screen and fills it in (terms agreed); the caller taps btnRegister.
		static void FillRegistration(string pEmail, string pPassword, string pConfirm)
		{
			Steps.LogOut();
			AndroidHost.Tap("login_btn_register");
			// "CA 1" is the default country code, and it appears once the registration screen has
			// loaded; typing earlier could reach fields that are not there yet.
			Steps.Until(() => AndroidHost.Screen().Contains("CA 1"));
			AndroidHost.Type("txtFirstName", "Tom");
			AndroidHost.Type("txtLastName", "Lee");
			// The random seven-digit suffix gives a ten-digit number starting 416, so each
			// registration has its own phone number.
			AndroidHost.Type("txtPhoneNumber", "416" + Random.Shared.Next(1000000, 9999999));
			AndroidHost.Type("txtEmailAddress", pEmail);
			AndroidHost.Type("txtPassword", pPassword);
			AndroidHost.Type("txtConfirmPassword", pConfirm);
			// Back hides the keyboard so chkTerms can be tapped.
			AndroidHost.Back();
			AndroidHost.Tap("chkTerms");
		}

		static string NewEmail() => "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";

		[Fact]
		public void RegisterSendsRecaptchaTokenAndOpensActivation()
		{
			var email = NewEmail();
			// The count is taken before registering, so the later check shows this registration
			// added a token.
			int tokens = mFixture.Server.Store.CaptchaTokens.Count;
			FillRegistration(email, "Secret123", "Secret123");
			// A number typed with dashes keeps its digits in the mask.
			var phone = Random.Shared.Next(1000000, 9999999).ToString();
			// For example, phone "5550123" is typed as "416-555-0123" and must be stored as "(416)
			// 555-0123".
			AndroidHost.Type("txtPhoneNumber", $"416-{phone[..3]}-{phone[3..]}");
			AndroidHost.Tap("llCountryCode");
			Steps.Until(() => AndroidHost.Current is SelectCountryActivity);
			// The second entry in the country list is the one the screen then shows as "US 1".
			AndroidHost.Item("listView", 1);
			Steps.Until(() => AndroidHost.Screen().Contains("tvCountryCode \"US 1\""));
			AndroidHost.Tap("btnRegister");
			Steps.Until(() => AndroidHost.Current is ActivationActivity);
			Assert.True(mFixture.Server.Store.CaptchaTokens.Count > tokens);
			var acc = Account(email);
			Assert.False(acc.Activated);
			Assert.Equal($"(416) {phone[..3]}-{phone[3..]}", acc.User.PhoneNumber);
			Assert.DoesNotContain("btn_resendEmail", AndroidHost.Screen());
			AndroidHost.Tap("btn_cancel");
			Steps.Until(() => AndroidHost.Current is LoginActivity);
		}

		[Fact]
		public void ActivationCodeFromSmsActivatesAndLogsIn()
		{
			var email = NewEmail();
			FillRegistration(email, "Secret123", "Secret123");
			AndroidHost.Tap("btnRegister");
			Steps.Until(() => AndroidHost.Current is ActivationActivity);
			AndroidHost.Tap("btn_continue");
			// The toast is checked right away because the tap is refused on the spot, with no
			// server call to wait for.
			Assert.Contains("[toast] Please enter the complete 4-digit code", AndroidHost.Screen());
			// The activation screen reads the code from the SMS intent and sends it with no
			// typing, which leads to Home.
			AndroidHost.SendBroadcast(Android.Provider.Telephony.Sms.Intents.CreateReceivedIntent("+14165550000", "Your verification code is " + Account(email).ActivationCode));
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			Assert.True(Account(email).Activated);
			Steps.LogOut();
		}

		[Fact]
		public void RegisterShowsPasswordRuleMessages()
		{
			var email = NewEmail();
			FillRegistration(email, "", "");
			// Each tuple breaks one rule: the confirmation differs, no uppercase letter, no digit,
			// then only six characters. button1 closes each message dialog before the next round.
			foreach (var (password, confirm, message) in new[] { ("Secret123", "Secret124", Messages.usr_register_passwordNotMatch), ("secret123", "secret123", Messages.usr_register_password_error_uppercase),
				("Secret", "Secret", Messages.usr_register_password_error_digit), ("Secre1", "Secre1", Messages.usr_register_password_error_min) })
			{
				AndroidHost.Type("txtPassword", password);
				AndroidHost.Type("txtConfirmPassword", confirm);
				AndroidHost.Tap("btnRegister");
				Assert.Contains(message, AndroidHost.Screen());
				AndroidHost.Tap("button1");
			}
			// Every attempt was refused, so no account was created.
			Assert.Null(Account(email));
		}

		[Fact]
		public void RegisterNeedsValidEmailAndTerms()
		{
			FillRegistration("not-an-email", "Secret123", "Secret123");
			AndroidHost.Tap("btnRegister");
			Assert.Contains(Messages.usr_register_invalidEmail, AndroidHost.Screen());
			AndroidHost.Tap("button1");
			AndroidHost.Type("txtEmailAddress", NewEmail());
			// Unchecking the terms disables register; the next tap checks them again, so the short
			// phone alone must also keep it disabled.
			AndroidHost.Tap("chkTerms");
			Assert.Contains("btnRegister \"register\" (disabled)", AndroidHost.Screen());
			AndroidHost.Tap("chkTerms");
			AndroidHost.Type("txtPhoneNumber", "41655");
			Assert.Contains("btnRegister \"register\" (disabled)", AndroidHost.Screen());
			// Back (after the keyboard) leaves the registration for the login screen.
			AndroidHost.Back();
			AndroidHost.Back();
			Assert.IsType<LoginActivity>(AndroidHost.Current);
		}

		[Fact]
		public void OutOfDateVersionOpensUpdatePrompt()
		{
			Steps.LogOut();
			var version = mFixture.Server.Store.MinAppVersion;
			// "999.0" is above the running app's version, so the launch opens the prompt; the
			// finally block restores the value so later launches go on as normal.
			mFixture.Server.Store.MinAppVersion = "999.0";
			try
			{
				Steps.Launch();
				Steps.Until(() => AndroidHost.Current is VersionPromptActivity);
				Assert.Contains(Messages.common_version_updatePrompt, AndroidHost.Screen());
			}
			finally
			{
				mFixture.Server.Store.MinAppVersion = version;
			}
		}

		[Fact]
		public void WrongPasswordShowsLoginFailed()
		{
			Steps.LogOut();
			AndroidHost.Type("et_username", "jane@example.com");
			AndroidHost.Type("et_password", "Wrong123");
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_login");
			Steps.Until(() => AndroidHost.Screen().Contains(Labels.usr_login_failed));
			AndroidHost.Tap("button1");
			Assert.IsType<LoginActivity>(AndroidHost.Current);
		}

		[Fact]
		public void ForgotPasswordByEmailSendsResetCode()
		{
			Steps.LogOut();
			Assert.Contains("btnForgotPassword \"forgot password?\"", AndroidHost.Screen());
			AndroidHost.Tap("btnForgotPassword");
			// The first button1 answers the dialog that btnForgotPassword opens, and the second
			// submits the typed email.
			AndroidHost.Tap("button1");
			AndroidHost.Type("EditText", "jane@example.com");
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Screen().Contains(Messages.usr_resetPassword_sent));
			AndroidHost.Tap("button1");
			Assert.NotNull(Account("jane@example.com").RecoveryCode);
		}

		[Fact]
		public void LoginOfInactiveAccountResendsAndTakesActivationCode()
		{
			var email = NewEmail();
			var store = mFixture.Server.Store;
			lock (store.Sync)
			{
				// Added under the lock as an inactive account at company 212 whose activation code
				// is "1111", so a new code can be told apart from it.
				store.Accounts.Add(new Account { PasswordHash = Store.Hash("Sample123"), Activated = false, ActivationCode = "1111", CompanyIds = { 212 }, User = new BIUser { UserId = store.NextId(), CompanyId = 212, RoleId = 1, UserName = email, Email = email, FirstName = "Ina" } });
			}
			Steps.LogOut();
			AndroidHost.Type("et_username", email);
			AndroidHost.Type("et_password", "Sample123");
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_login");
			Steps.Until(() => AndroidHost.Screen().Contains(Labels.usr_activateAccount));
			// button2 asks for the code to be sent again; the wait passes only once the server has
			// replaced "1111".
			AndroidHost.Tap("button2");
			Steps.Until(() => Account(email).ActivationCode != "1111");
			AndroidHost.Tap("login_btn_login");
			Steps.Until(() => AndroidHost.Screen().Contains(Labels.usr_activateAccount));
			AndroidHost.Type("EditText", Account(email).ActivationCode);
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			Assert.True(Account(email).Activated);
			Steps.LogOut();
		}

		[Fact]
		public void RecoverExistingAccountBySmsCodeAndSetNewPassword()
		{
			// The email is already taken, so register fails and the screen then offers
			// btnRecoverAccount, which the next line shows was absent before.
			FillRegistration("jane@example.com", "Secret123", "Secret123");
			Assert.DoesNotContain("btnRecoverAccount", AndroidHost.Screen());
			AndroidHost.Tap("btnRegister");
			Steps.Until(() => AndroidHost.Screen().Contains("btnRecoverAccount"));
			AndroidHost.Tap("btnRecoverAccount");
			Steps.Until(() => AndroidHost.Current is RecoverAccountActivity);
			AndroidHost.Tap("btnSendCode");
			Steps.Until(() => Account("jane@example.com").RecoveryCode != null && AndroidHost.Screen().Contains("llCodeContainer"));
			// A wrong code from an SMS (no digit in common with the right one) fills the boxes and is refused.
			var code = Account("jane@example.com").RecoveryCode;
			// Digits 0 to 8 map to the next digit and 9 maps to 1, so every position changes; for
			// example "4709" becomes "5811".
			AndroidHost.SendBroadcast(Android.Provider.Telephony.Sms.Intents.CreateReceivedIntent("+14165550000", "Your verification code is " + string.Concat(code.Select(c => (char)('1' + (c - '0') % 9)))));
			Steps.Until(() => AndroidHost.Screen().Contains("tvCodeError"));
			// Typed again key by key from the first box: each box selects its digit on focus, so the new one replaces it.
			AndroidHost.Tap("EditText");
			AndroidHost.Keys(code);
			Steps.Until(() => AndroidHost.Current is UpdateRecoveredAccountActivity);
			AndroidHost.Type("txtUsername", "jane@example.com");
			AndroidHost.Type("txtPassword", "Sample123");
			AndroidHost.Type("txtConfirmPassword", "Sample123");
			// The phone and its confirmation are fields without ids that the screen adds to llEmailPhoneContainer.
			AndroidHost.Type("EditText#2", "4165550100");
			AndroidHost.Type("EditText#3", "4165550100");
			AndroidHost.Back();
			AndroidHost.Tap("btnUpdate");
			Steps.Until(() => AndroidHost.Current is not UpdateRecoveredAccountActivity);
			// A successful update clears the recovery code and sets jane's password back to
			// Sample123, the password Steps.LogIn uses by default.
			Assert.Null(Account("jane@example.com").RecoveryCode);
			Assert.Equal(Store.Hash("Sample123"), Account("jane@example.com").PasswordHash);
		}
	}
}
