using System;
using System.Linq;
using Android.Host;
using Android.Webkit;
using AndroidX.Fragment.App;
using CustomControls.Android;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.MauiFragments;
using Xunit;
using Xunit.Abstractions;

namespace TelleLio.Tests
{
	[Collection("app")]
	public class MauiPagesTests
	{
		readonly AppFixture mFixture;
		readonly ITestOutputHelper mOut;

		public MauiPagesTests(AppFixture pFixture, ITestOutputHelper pOut)
		{
			mFixture = pFixture;
			mOut = pOut;
		}

		/// The handler that MauiPageFragment made for the page hosted under pTag (or the first of type T) on the top screen.
		static T Handler<T>(string pTag = null) where T : class => AndroidHost.Run(() => ((FragmentActivity)AndroidHost.Current).SupportFragmentManager.Fragments
			.OfType<MauiPageFragment>().Where(f => pTag == null || f.Tag == pTag).Select(f => f.MauiPageView?._handler as T).FirstOrDefault(h => h != null));

		/// Registration at Lakeshore Collision (219) asks its seeded sign-up form 702.
		[Fact]
		public void SignupWebFormOpensInRegistrationAndItsBridgeGatesRegister()
		{
			Steps.LogOut();
			Steps.Launch();
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_register");
			AndroidHost.Type("etCompanyId", "219");
			AndroidHost.Tap("btnNext");
			Steps.WaitFor("tvCompanyName \"Lakeshore Collision\"");
			AndroidHost.Tap("btnNext");
			Steps.Until(() => AndroidHost.Current is RegisterActivity && Handler<FormExtViewHandler>() != null);
			var web = Handler<FormExtViewHandler>().PlatformView;
			Assert.Matches(@"frame\.setAttribute\('src', 'http://127\.0\.0\.1:\d+/portal/form\?formId=702&session=[^']*&type=2'\)", web.Data);
			// The page's load-finished broadcast reached FormExtViewHandlerChangeListener: the loading dialog is gone.
			Steps.Until(() => !AndroidHost.Screen().Contains("ProgressDialog"));
			// A fractional height from the form grows the frame to it plus the margins.
			AndroidHost.Script("jsBridge.resize", "320.5");
			Steps.Until(() => web.Scripts.Any(x => x.Contains("style.height='421px'")));
			var email = "f" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
			foreach (var (id, text) in new[] { ("txtFirstName", "Ann"), ("txtLastName", "Fox"), ("txtPhoneNumber", "416" + Random.Shared.Next(1000000, 9999999)), ("txtEmailAddress", email), ("txtPassword", "Secret123"), ("txtConfirmPassword", "Secret123") })
			{
				AndroidHost.Type(id, text);
			}
			AndroidHost.Back();
			AndroidHost.Tap("chkTerms");
			Assert.Contains("btnRegister \"register\" (disabled)", AndroidHost.Screen());
			AndroidHost.Script("jsBridge.validation", "true");
			Steps.Until(() => !AndroidHost.Screen().Contains("btnRegister \"register\" (disabled)"));
			AndroidHost.Tap("btnRegister");
			Steps.Until(() => web.Scripts.Any(x => x.Contains("event: 'submit'")));
			Assert.Equal(219, mFixture.Server.Store.AccountByName(email).User.CompanyId);
			Assert.IsType<RegisterActivity>(AndroidHost.Current);
			AndroidHost.Script("jsBridge.submitted");
			Steps.Until(() => AndroidHost.Current is ActivationActivity);
			AndroidHost.Tap("btn_cancel");
			Steps.Until(() => AndroidHost.Current is LoginActivity);
		}

		/// Logged in, Menu -> Payment: the list's footer "add card" opens the Stripe page.
		static WebView OpenStripePage()
		{
			Steps.LogIn();
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 1);
			Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
			Steps.Until(() => AndroidHost.Current.FindViewById<Android.Widget.ListView>(Resource.Id.lvItems).Adapter?.Count > 0);
			AndroidHost.Item("lvItems", AndroidHost.Run(() => AndroidHost.Current.FindViewById<Android.Widget.ListView>(Resource.Id.lvItems).Adapter.Count));
			Steps.Until(() => AndroidHost.Current is AddPaymentMethodActivity);
			return Handler<StripeFormViewHandler>("Stripe").PlatformView;
		}

		[Fact]
		public void StripePageAddsTheCard()
		{
			var web = OpenStripePage();
			Assert.Equal("https://www.booking.example/", web.BaseUrl);
			Assert.Contains("ADD CARD", web.Data);
			Assert.DoesNotContain("REPLACE_", web.Data);
			Assert.Contains(web.Scripts, s => s.Contains("function CSgetToken(data){jsBridge.getToken(data);}"));
			Assert.DoesNotContain("pbLoader", AndroidHost.Screen());
			long userId = mFixture.Server.Store.Accounts.First(a => a.User.UserName == "jane@example.com").User.UserId;
			int before = mFixture.Server.Store.Cards.TryGetValue(userId, out var cards) ? cards.Count : 0;
			try
			{
				AndroidHost.Script("jsBridge.getToken", "{\"token\":\"tok_4000056655665556\",\"brand\":\"Visa\",\"last4\":\"5556\"}");
				Steps.Until(() => AndroidHost.Screen().Contains("button1"));
				Assert.Contains("5556", AndroidHost.Screen());
				Assert.Contains(mFixture.Server.Store.Cards[userId], c => c.InnerId == "tok_4000056655665556" && c.Last4 == "5556");
				Assert.Equal(before + 1, mFixture.Server.Store.Cards[userId].Count);
				Assert.Contains("showBtnLoading();", web.Scripts);
				AndroidHost.Tap("button1");
				Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
			}
			finally
			{
				// The card is taken off again, so later bookings are not charged to it.
				lock (mFixture.Server.Store.Sync) { (mFixture.Server.Store.Cards.TryGetValue(userId, out var saved) ? saved : null)?.RemoveAll(c => c.InnerId == "tok_4000056655665556"); }
				SharedCore.Helpers.DataHelper.DownloadCustomerPaymentMethods(TelleLio.AndroidNS.BookItApp.Auth).Wait();
			}
		}

		[Fact]
		public void StripePageErrorsShowAndBadTokenAddsNothing()
		{
			var web = OpenStripePage();
			long userId = mFixture.Server.Store.Accounts.First(a => a.User.UserName == "jane@example.com").User.UserId;
			int before = mFixture.Server.Store.Cards.TryGetValue(userId, out var cards) ? cards.Count : 0;
			AndroidHost.Script("jsBridge.showError", "Your card number is incomplete.");
			Steps.Until(() => AndroidHost.Screen().Contains("[toast] Your card number is incomplete."));
			// getToken data without a last4 key is dropped by StripeFormView: no card is sent.
			AndroidHost.Script("jsBridge.getToken", "{\"token\":\"tok_x\"}");
			Steps.Until(() => web.Scripts.Contains("hideBtnLoading();"));
			Assert.Equal(before, mFixture.Server.Store.Cards.TryGetValue(userId, out cards) ? cards.Count : 0);
			Assert.IsType<AddPaymentMethodActivity>(AndroidHost.Current);
			AndroidHost.Tap("imgNavIcon");
		}

		/// jane adds the automotive business (seeded with her RO 4711); its Home shows the repair's status card.
		[Fact]
		public void VehicleStatusPageShowsTheStatusAndOpensTheSurvey()
		{
			Steps.LogIn();
			try
			{
				// The business search runs once the device has a location fix.
				AndroidHost.Run(() => ((Android.Locations.LocationManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.LocationService))
					.SetTestProviderLocation("gps", new Android.Locations.Location("gps") { Latitude = 43.65, Longitude = -79.38 }));
				AndroidHost.Tap("Button");
				Steps.Until(() => AndroidHost.Current is BusinessActivity && !AndroidHost.Screen().Contains("[dialog"));
				AndroidHost.Type("et_company", "Collision");
				AndroidHost.Editor("et_company", Android.Views.InputMethods.ImeAction.Done);
				Steps.Until(() => AndroidHost.Screen().Contains("Lakeshore Collision"));
				AndroidHost.Item("lv_companies", 0);
				Steps.Until(() => AndroidHost.Current is HomeActivity && AndroidHost.Screen().Contains("tvRONumber \"RO # 4711\""));
				// Home lists this business's appointments only: none of jane's at Sample Studio.
				Steps.Until(() => AndroidHost.Screen().Contains("No upcoming appointments"));
				Assert.Contains("tvDeliveryDate \"" + System.DateTime.Today.AddDays(2).ToString("MMMM d, yyyy") + "\"", AndroidHost.Screen());
				AndroidHost.Tap("btnViewDetail");
				Steps.Until(() => AndroidHost.Current is VehicleStatusActivity && Handler<SimplicityViewHandler>("VehicleStatus")?.PlatformView.Data?.Contains("In repair") == true);
				var web = Handler<SimplicityViewHandler>("VehicleStatus").PlatformView;
				Assert.Contains("\"RO\":\"RO # 4711\"", web.Data);
				Assert.Contains("\"StatusPercentage\":50", web.Data);
				Assert.Contains("\"NextStageStatusCode\":\"READY\"", web.Data);
				Assert.Contains("{\"Title\":\"Ready for pickup\",\"Completed\":false", web.Data);
				Assert.Contains(web.Scripts, s => s.Contains(SimplicityViewHandler.JSGetFormFunction));
				// The page's survey link: the screen closes and the survey opens signed in.
				AndroidHost.Script("jsBridge.goToSurvey", mFixture.Server.Url + "portal/survey?ro=4711");
				Steps.Until(() => AndroidHost.Current is AuthWebviewActivity);
				Assert.Equal(mFixture.Server.Url + "portal/survey?ro=4711", AndroidHost.Current.FindViewById<WebView>(Resource.Id.wvMain).Url);
				AndroidHost.Back();
			}
			finally
			{
				// The device drops the 219 account before logging out: a logout from one of two accounts of one user
				// switches to the other while the shared token of the first may still go out.
				lock (mFixture.Server.Store.Sync) { mFixture.Server.Store.AccountByName("jane@example.com").CompanyIds.Remove(219); }
				AndroidHost.Run(() =>
				{
					TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample Studio", 212, "CA", Android.App.Application.Context);
					BookItApp.Auth.DeleteCredentials(219, "jane@example.com");
					BookItApp.Auth.SwitchAccountsToFirst();
					SharedCore.WebServices.WebServiceBase.AuthToken = "";
				});
				Steps.LogOut();
			}
		}
	}
}
