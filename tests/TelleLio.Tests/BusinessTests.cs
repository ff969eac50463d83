/*
 * xUnit tests that drive the app on the Android host through business search, registering at a
 * business by its id, and adding, linking, deleting and switching business accounts for jane.
 * xUnit builds a new instance for each test, so the constructor and Dispose run around every test.
 * The constructor gives the device a GPS fix. Each test may change jane's company memberships in
 * the server store and the static SharedConfig.AppType. Dispose puts both back to one business at
 * 212 and wipes saved credentials, so the next test starts from the same state.
 */
using System;
using System.Linq;
using Android.Host;
using BookItCore.AppLocalization;
using SharedCore;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using Xunit;

namespace TelleLio.Tests
{
	/// Finding a business, registering at one by its id, adding or linking another business account and switching between them.
	[Collection("app")]
	public class BusinessTests : IDisposable
	{
		readonly AppFixture mFixture;

		/// <summary>
		/// Runs before every test, on the host's thread through AndroidHost.Run, so a test that
		/// removes the provider still gets it back next time.
		/// </summary>
		public BusinessTests(AppFixture pFixture)
		{
			mFixture = pFixture;
			// The device has a location fix, so the business search runs with it.
			AndroidHost.Run(() => ((Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService))
				.SetTestProviderLocation("gps", new Android.Locations.Location("gps") { Latitude = 43.65, Longitude = -79.38 }));
		}

		/// Back to one business: jane's other business accounts leave the server and the device (a logout of one of them
		/// would end the session the others share in the server stand-in, where she is one user at every business).
		public void Dispose()
		{
			SharedConfig.AppType = AppType.Generic;
			lock (mFixture.Server.Store.Sync) { mFixture.Server.Store.AccountByName("jane@example.com").CompanyIds.RemoveAll(x => x != 212); }
			AndroidHost.Run(() =>
			{
				// Every company in the store, including 212, loses jane's saved credentials.
				StaticPreferences.SaveBusinessSettings("Sample Studio", 212, "CA", Android.App.Application.Context);
				foreach (var id in mFixture.Server.Store.Businesses.Select(x => x.CompanyId))
				{
					BookItApp.Auth.DeleteCredentials(id, "jane@example.com");
				}
			});
		}

		/// jane (belonging to pCompanies) logs in at 212 in a multi-business app and opens the business search from the account list.
		void OpenAddBusiness(params long[] pCompanies)
		{
			// Replaces jane's memberships instead of adding to them; OpenAddBusiness(212, 218)
			// leaves exactly [212, 218].
			lock (mFixture.Server.Store.Sync) { var jane = mFixture.Server.Store.AccountByName("jane@example.com"); jane.CompanyIds.Clear(); jane.CompanyIds.AddRange(pCompanies); }
			// Set before logging in, which needs the saved business to be 212; Dispose puts it
			// back to Generic.
			SharedConfig.AppType = AppType.MultiTenant;
			AndroidHost.Run(() => StaticPreferences.SaveBusinessSettings("Sample Studio", 212, "CA", Android.App.Application.Context));
			Steps.LogIn();
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
			// Tapping the welcome line opens the account list, and the first Button on it opens
			// the business search.
			AndroidHost.Tap("tvWelcome");
			AndroidHost.Tap("Button");
			Search("Sample");
		}

		static void Search(string pText)
		{
			// Waits for the search screen with no dialog over it, so the typed text reaches
			// et_company.
			Steps.Until(() => AndroidHost.Current is BusinessActivity && !AndroidHost.Screen().Contains("[dialog"));
			AndroidHost.Type("et_company", pText);
			// The IME Done action starts the search; the "other businesses found" summary marks
			// that results have arrived.
			AndroidHost.Editor("et_company", Android.Views.InputMethods.ImeAction.Done);
			Steps.Until(() => AndroidHost.Screen().Contains("other businesses found"));
		}

		static void ShowsHomeOf(long pCompanyId, string pName)
		{
			// All four checks must hold in the same poll: the activity, the signed-in company id,
			// the welcome name and no open dialog.
			Steps.Until(() => AndroidHost.Current is HomeActivity && BookItApp.Auth.CompanyId == pCompanyId && AndroidHost.Screen().Contains("tvWelcome \"" + pName + "\"") && !AndroidHost.Screen().Contains("[dialog"));
		}

		bool JaneBelongsTo(long pCompanyId) { lock (mFixture.Server.Store.Sync) { return mFixture.Server.Store.AccountByName("jane@example.com").CompanyIds.Contains(pCompanyId); } }

		[Fact]
		public void FindBusinessAndLogInThere()
		{
			SharedConfig.AppType = AppType.Single;
			Steps.LogOut();
			// With no location known yet, the search runs without it.
			var locations = AndroidHost.Run(() => (Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService));
			// With the test provider removed and the cached location cleared, the first search has
			// no location to send.
			AndroidHost.Run(() => { locations.RemoveTestProvider("gps"); BookItApp.LastKnownLocation = null; });
			AndroidHost.Tap("et_business");
			Search("Sample");
			// Both searches list five companies; only the one with a location also reports two of
			// them as not nearby.
			Assert.Contains("lv_companies items=5", AndroidHost.Screen());
			AndroidHost.Back();
			AndroidHost.Back();
			AndroidHost.Run(() => locations.SetTestProviderLocation("gps", new Android.Locations.Location("gps") { Latitude = 43.65, Longitude = -79.38 }));
			AndroidHost.Tap("et_business");
			Search("Sample");
			var screen = AndroidHost.Screen();
			Assert.Contains("lv_companies items=5", screen);
			Assert.Contains("\"2 other businesses found, not nearby. \"", screen);
			AndroidHost.Item("lv_companies", 0);
			// Picking the first result fills the business field with its name and address before
			// the login.
			Steps.Until(() => AndroidHost.Screen().Contains("et_business \"Sample Studio (100 King St W)\""));
			AndroidHost.Type("et_username", "jane@example.com");
			AndroidHost.Type("et_password", "Sample123");
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_login");
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			// The login lands on Home at company 212.
			Assert.Equal(212, BookItApp.Auth.CompanyId);
		}

		/// Logged out, the launcher shows the landing screen under the login screen.
		static void OpenLanding()
		{
			Steps.LogOut();
			// Launch leaves the login screen on top, and one Back shows the LandingActivity under
			// it.
			Steps.Launch();
			AndroidHost.Back();
			Assert.IsType<LandingActivity>(AndroidHost.Current);
		}

		[Fact]
		public void RegisterAtBusinessById()
		{
			OpenLanding();
			AndroidHost.Tap("login_btn_register");
			AndroidHost.Type("etCompanyId", "213");
			AndroidHost.Tap("btnNext");
			Steps.Until(() => AndroidHost.Screen().Contains("tvCompanyName \"Sample Spa\""));
			AndroidHost.Tap("btnNext");
			Steps.Until(() => AndroidHost.Current is RegisterActivity && AndroidHost.Screen().Contains("txtCompany \"Sample Spa\""));
		}

		[Fact]
		public void UnknownBusinessIdShowsInvalidMessage()
		{
			OpenLanding();
			AndroidHost.Tap("login_btn_register");
			// Next stays disabled until an id is typed; 999 is not a known company, so an error
			// dialog appears.
			Assert.Contains("btnNext \"" + Labels.common_next + "\" (disabled)", AndroidHost.Screen());
			AndroidHost.Type("etCompanyId", "999");
			AndroidHost.Tap("btnNext");
			Steps.Until(() => AndroidHost.Screen().Contains(Messages.usr_register_enterBusiness_invalidError));
			Assert.Contains(Labels.common_invalidBusinessId, AndroidHost.Screen());
			AndroidHost.Tap("button1");
			// Dismissing the dialog keeps the user on the id screen.
			Assert.IsType<ValidateBusinessActivity>(AndroidHost.Current);
		}

		[Fact]
		public void AddBusinessAndSwitchBack()
		{
			OpenAddBusiness(212);
			// jane belongs only to 212, so the second result adds her at 213 and switches to it.
			AndroidHost.Item("lv_companies", 1);
			ShowsHomeOf(213, "Sample Spa");
			Assert.True(JaneBelongsTo(213));
			AndroidHost.Tap("tvWelcome");
			Steps.Until(() => AndroidHost.Screen().Contains("TextView \"Sample Studio\\njane@example.com"));
			// The first account in the list is Sample Studio, so picking it switches back to 212.
			AndroidHost.Item("lsvAccounts", 0);
			ShowsHomeOf(212, "Sample Studio");
		}

		/// Deleting the profile at the business just added removes jane there only; the app switches to her account at 212, still signed in.
		[Fact]
		public void DeleteTheProfileAtOneBusinessKeepsTheOther()
		{
			OpenAddBusiness(212);
			AndroidHost.Item("lv_companies", 1);
			ShowsHomeOf(213, "Sample Spa");
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Tap("btn_deleteUser");
			AndroidHost.Type("EditText", "Moving away");
			AndroidHost.Tap("button2");
			ShowsHomeOf(212, "Sample Studio");
			Steps.Until(() => AndroidHost.Screen().Contains("Welcome, Jane"));
			Assert.False(JaneBelongsTo(213));
			Assert.True(JaneBelongsTo(212));
			// Only the membership at 213 is gone; the account itself is not marked deleted.
			Assert.False(mFixture.Server.Store.AccountByName("jane@example.com").Deleted);
		}

		[Fact]
		public void PickFromMoreAfterLinkPromptAddsBusiness()
		{
			OpenAddBusiness(212);
			// The first result only offers to link an account; after Back, the full list under
			// tv_more adds her at 217 instead.
			AndroidHost.Item("lv_companies", 0);
			Steps.Until(() => AndroidHost.Screen().Contains("btn_add \"" + Labels.usr_linkAccount + "\""));
			AndroidHost.Back();
			AndroidHost.Tap("tv_more");
			Steps.Until(() => AndroidHost.Current is BusinessCompaniesActivity);
			AndroidHost.Item("lvCompanies", 0);
			ShowsHomeOf(217, "Sample Wellness");
			Assert.True(JaneBelongsTo(217));
			AndroidHost.Tap("tvWelcome");
			AndroidHost.Item("lsvAccounts", 0);
			ShowsHomeOf(212, "Sample Studio");
		}

		[Fact]
		public void LinkExistingAccountFromMoreBusinesses()
		{
			OpenAddBusiness(212, 218);
			AndroidHost.Tap("tv_more");
			Steps.Until(() => AndroidHost.Current is BusinessCompaniesActivity);
			// The list under tv_more shows two companies, and the "tattoo" search narrows it to
			// 218, where jane already has an account.
			Assert.Contains("lvCompanies items=2", AndroidHost.Screen());
			AndroidHost.Type("etSearch", "tattoo");
			AndroidHost.Item("lvCompanies", 0);
			Steps.Until(() => AndroidHost.Screen().Contains("btn_add \"" + Labels.usr_linkAccount + "\""));
			Assert.Contains(Messages.usr_existingAccount_prompt, AndroidHost.Screen());
			AndroidHost.Type("et_password", "Wrong123");
			AndroidHost.Tap("btn_add");
			// A wrong password brings an error dialog; after it is dismissed, the right password
			// links 218 and switches to it.
			Steps.Until(() => AndroidHost.Screen().Contains("The user name or password is incorrect."));
			AndroidHost.Tap("button1");
			AndroidHost.Type("et_password", "Sample123");
			AndroidHost.Tap("btn_add");
			ShowsHomeOf(218, "Sample Tattoo");
			AndroidHost.Tap("tvWelcome");
			AndroidHost.Item("lsvAccounts", 0);
			ShowsHomeOf(212, "Sample Studio");
		}
	}
}
