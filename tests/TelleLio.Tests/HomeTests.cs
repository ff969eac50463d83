/*
 * Drives the app through AndroidHost as the seeded user jane at company 212, checking both the
 * screens and the fake server's store. The constructor runs before each test: it relaunches the
 * app and logs in only when jane is not already home at 212, then waits until no dialog shows.
 * Small helpers open drawer entries by position or title, step back to the home shell and wait for
 * texts. Tests that change server data set it back at their end or in finally, because each test
 * in the "app" collection shares one store and one app.
 */
using System;
using System.Linq;
using Android.Host;
using BookItCore.AppLocalization;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using Xunit;

namespace TelleLio.Tests
{
	/// The home shell (menu, tabs), the company home page, browsing and the profile pages, as jane at company 212.
	[Collection("app")]
	public class HomeTests
	{
		readonly AppFixture mFixture;

		public HomeTests(AppFixture pFixture)
		{
			mFixture = pFixture;
			// jane picked company 212 before (as BusinessActivity leaves it), so the login is at that business.
			// A new home screen from the launcher; a login only when jane is not signed in at 212 already.
			Steps.Launch();
			// The login is skipped only when the home screen shows with jane at 212. Any other
			// screen, user or company leads to saving the business and logging in.
			if (!(AndroidHost.Current is HomeActivity && AndroidHost.Run(() => BookItApp.Auth?.UserName == "jane@example.com" && BookItApp.Auth.CompanyId == 212)))
			{
				AndroidHost.Run(() => StaticPreferences.SaveBusinessSettings("Sample Salon", 212, "Canada", Android.App.Application.Context));
				Steps.LogIn();
			}
			// Taps made while a dialog from the launch or login is still up would land on that
			// dialog, so the setup waits it out.
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
		}

		static void Menu(int pItem)
		{
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", pItem);
		}

		/// Opens the menu entry with this title (entries such as My Packages show only for some users).
		static void Menu(string pTitle)
		{
			AndroidHost.Tap("llQuickNav");
			// The screen dump is cut at left_drawer and each tvTitle line is trimmed, so a title's
			// index is its drawer position. A title that is not shown gives -1.
			var titles = AndroidHost.Screen().Split("left_drawer")[1].Split('\n').Where(x => x.Contains("tvTitle \"")).Select(x => x.Trim()).ToList();
			AndroidHost.Item("left_drawer", titles.IndexOf("tvTitle \"" + pTitle + "\""));
		}

		/// Goes back until the home shell's menu button shows again.
		static void BackHome()
		{
			// At most five Backs, so a screen that never shows llQuickNav cannot keep the loop
			// going.
			for (int i = 0; i < 5 && !AndroidHost.Screen().Contains("llQuickNav"); i++)
			{
				AndroidHost.Back();
			}
		}

		static void Shows(params string[] pTexts)
		{
			foreach (var text in pTexts)
			{
				Steps.Until(() => AndroidHost.Screen().Contains(text));
			}
		}

		[Fact]
		public void HomeShowsCompanyPagesAndMenu()
		{
			// Appointments other tests booked for jane are cancelled, so the home page lists only her seeded colour that waits for her.
			var store = mFixture.Server.Store;
			lock (store.Sync)
			{
				store.Appointments.Where(x => x.CustomerId == store.AccountByName("jane@example.com").User.UserId && x.StatusId <= 2).ToList().ForEach(x => x.StatusId = 5);
			}
			// Relaunching reloads the home page with the changed statuses.
			Steps.Launch();
			Shows("Welcome, Jane", "120 Points", "Spring promo", "Styling lookbook", "Braiding tutorial", "Caring for coloured hair", "tvStatus \"Edited\"", "tvApptService \"Colour x 1 spot\"");
			AndroidHost.Tap("llQuickNav");
			Shows("Jane Doe", "Referral Code: JANE1001", "Downtown", "Account", "Feedback", "Log Out");
			AndroidHost.Back();
			// Back closes the drawer, and the referral code shows only inside it.
			Assert.DoesNotContain("Referral Code", AndroidHost.Screen());
			// The tlIcon tabs are picked by position: 2 shows the categories, 4 the classes, and 0
			// returns to the company home page.
			AndroidHost.Item("tlIcon", 2);
			Shows("Categories");
			AndroidHost.Item("tlIcon", 4);
			Shows("Evening Yoga");
			AndroidHost.Item("tlIcon", 0);
			Shows("Spring promo");
		}

		[Fact]
		public void BrowseCategoriesAndServices()
		{
			AndroidHost.Item("tlIcon", 2);
			Shows("Hair");
			AndroidHost.Item("listview", 0);
			Shows("Haircut", "$40.00", "Colour");
			AndroidHost.Item("lvCategories", 0);
			// Text that spans lines appears in the screen dump with its newline written as \n,
			// hence the escaped backslash.
			Shows("Haircut\\nA cut and style", "45 min  $40.00", "Book Appointment");
			AndroidHost.Tap("LoadingButton");
			Steps.Until(() => AndroidHost.Current is WizardActivity && AndroidHost.Screen().Contains("Downtown\\n100 King St W"));
			AndroidHost.Back();
		}

		[Fact]
		public void ChangePasswordChecksTheCurrentAndTheRepeat()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Tap("rl_password");
			// The wrong current password is refused first. The retry keeps Sample456 in etNew but
			// repeats Sample789, so it fails on the mismatch and no password changes.
			AndroidHost.Type("etCurrent", "Wrong123");
			AndroidHost.Type("etNew", "Sample456");
			AndroidHost.Type("etConfirm", "Sample456");
			AndroidHost.Tap("btnUpdateReminder");
			Shows(Messages.usr_changePassword_currentIncorrect);
			AndroidHost.Tap("button1");
			AndroidHost.Type("etCurrent", "Sample123");
			AndroidHost.Type("etConfirm", "Sample789");
			AndroidHost.Tap("btnUpdateReminder");
			Shows(Messages.usr_changePassword_notMatching);
			AndroidHost.Tap("button1");
		}

		[Fact]
		public void EditProfileSavesOnServer()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Type("et_firstname", "Janet");
			AndroidHost.Type("et_city", "Ottawa");
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
			var user = mFixture.Server.Store.AccountByName("jane@example.com").User;
			// The server user must hold the new name and city. The name is then put back and the
			// city emptied.
			Assert.Equal(("Janet", "Ottawa"), (user.FirstName, user.Address.City));
			AndroidHost.Type("et_firstname", "Jane");
			AndroidHost.Type("et_city", "");
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
		}
		[Fact]
		public void LoyaltyShowsTiersAndPointsPerService()
		{
			AndroidHost.Tap("llStatus");
			Shows("Hello, Jane", "Silver", "Loyalty Levels", "Bronze", "0 - 99 PTS", "Gold");
			AndroidHost.Tap("item_loyalty_tvTitle");
			Shows("Referral", "Haircut", "10 PTS");
			AndroidHost.Back();
			// One Back leaves the tier detail, the second leaves the loyalty page.
			AndroidHost.Back();
		}

		[Fact]
		public void ActivityHistoryListsTheProfileChange()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			// Saving without edits is enough to add a "Profile updated" entry to the activity
			// history.
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
			BackHome();
			Menu(2);
			Shows("Profile updated");
		}

		[Fact]
		public void FeedbackReachesTheServer()
		{
			Menu(Labels.menu_feedback);
			AndroidHost.Tap("btnSend");
			// Sending empty feedback opens no dialog. Only after text is typed does it reach the
			// store's Feedback.
			Assert.DoesNotContain("[dialog", AndroidHost.Screen());
			AndroidHost.Type("txtFeedback", "Lovely studio");
			AndroidHost.Tap("btnSend");
			Shows("Thank You");
			Assert.Contains("Lovely studio", mFixture.Server.Store.Feedback);
			AndroidHost.Tap("button1");
			Shows("Spring promo");
		}
			[Fact]
		public void ChooseTheHomeLocationFromTheMenu()
		{
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Tap("ll_nav_header");
			Steps.Until(() => AndroidHost.Current is SelectListActivity);
			Shows("tvDescription \"100 King St W, Toronto  M5X 1A9, Canada\"", "tvDescription \"2300 Yonge St, Toronto  M4P 1E4, Canada\"");
			// Item 1 of the location list is Uptown.
			AndroidHost.Item("listView", 1);
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			Shows("tv_headerTitle \"Uptown\"", "tv_headerAddress1 \"2300 Yonge St, Toronto \"");
			// The choice is saved to the local database in the background; the app restarts once it is saved.
			Steps.Until(() => System.Threading.Tasks.Task.Run(async () => (await (await SharedCore.DataServices.Implementation.APPUserService.NewService()).GetWithChildren(BookItApp.Auth.UserId, true))?.HomeLocation?.LocationName).Result == "Uptown");
			Steps.Launch();
			AndroidHost.Tap("llQuickNav");
			Shows("tv_headerTitle \"Uptown\"");
			AndroidHost.Tap("ll_nav_header");
			Steps.Until(() => AndroidHost.Current is SelectListActivity);
			// After the relaunch the header still reads Uptown. Item 0 then sets Downtown back for
			// other tests.
			AndroidHost.Item("listView", 0);
			Shows("tv_headerTitle \"Downtown\"");
			AndroidHost.Back();
		}

		[Fact]
		public void PreferencesPickStaffGenderAndExcludedStaff()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_preferences");
			Shows("txt_exclude_staff \"No Preference\"");
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
			AndroidHost.Tap("staff_gender_panel");
			Steps.Until(() => AndroidHost.Current is SelectListActivity);
			Shows("No Preference", "Female", "Male");
			// Item 2, Male, is saved as "M", and excluding item 1, Alex Stone, saves staff id 301,
			// as the asserts below check.
			AndroidHost.Item("listView", 2);
			Shows("txt_staff_gender \"Male\"");
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
			AndroidHost.Tap("exclude_staff");
			Steps.Until(() => AndroidHost.Current is SelectListActivity);
			Shows("Alex Stone", "Stylist at Downtown");
			AndroidHost.Item("listView", 1);
			AndroidHost.Tap("btnDone");
			Shows("txt_exclude_staff \"Alex Stone\"");
			AndroidHost.Tap("btn_booknow");
			Shows("Profile Updated");
			var saved = mFixture.Server.Store.AccountByName("jane@example.com").User.Preferences;
			Assert.Contains(saved, x => x.Value == "M");
			Assert.Contains(saved, x => x.Value == "301");
			// Each panel is reset with item 0. Done is tapped only when the list is still open
			// after the pick.
			foreach (var panel in new[] { "staff_gender_panel", "exclude_staff" })
			{
				Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
				AndroidHost.Tap(panel);
				Steps.Until(() => AndroidHost.Current is SelectListActivity);
				AndroidHost.Item("listView", 0);
				if (AndroidHost.Current is SelectListActivity)
				{
					AndroidHost.Tap("btnDone");
				}
				Steps.Until(() => AndroidHost.Current is HomeActivity);
			}
			AndroidHost.Tap("btn_booknow");
			Shows("Profile Updated");
			// With both panels reset, the server user keeps no preferences.
			Assert.Empty(mFixture.Server.Store.AccountByName("jane@example.com").User.Preferences);
		}

		[Fact]
		public void AllergiesAreAddedAndRemoved()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Tap("rl_allergies");
			AndroidHost.Tap("ivAddAllergy");
			AndroidHost.Type("EditText", "Peanuts");
			AndroidHost.Tap("button1");
			Shows("Peanuts");
			AndroidHost.Back();
			Shows("tv_allergies \"Peanuts\"");
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
			Assert.Contains(mFixture.Server.Store.AccountByName("jane@example.com").User.UserAllergies, x => x.AllergyDesc == "Peanuts");
			AndroidHost.Tap("rl_allergies");
			// The first allergy in the list is picked and removed, and saving then leaves the
			// server list empty.
			AndroidHost.Item("lsvAllergies", 0);
			AndroidHost.Tap("ivAllergyRemove");
			AndroidHost.Back();
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
			Assert.Empty(mFixture.Server.Store.AccountByName("jane@example.com").User.UserAllergies);
		}
			/// Changes jane's password on the Change Password page: a password the rules refuse is stopped with the rule's message.
		static void ChangePassword(string pCurrent, string pNew)
		{
			AndroidHost.Tap("rl_password");
			AndroidHost.Type("etCurrent", pCurrent);
			// "sample" has no uppercase letter, so the rules refuse it before pNew is typed into
			// both fields.
			AndroidHost.Type("etNew", "sample");
			AndroidHost.Type("etConfirm", "sample");
			AndroidHost.Tap("btnUpdateReminder");
			Shows(Messages.usr_register_password_error_uppercase);
			AndroidHost.Tap("button1");
			AndroidHost.Type("etNew", pNew);
			AndroidHost.Type("etConfirm", pNew);
			AndroidHost.Tap("btnUpdateReminder");
			Shows(Messages.usr_changePassword_success);
			AndroidHost.Tap("button1");
		}

		[Fact]
		public void ChangePasswordSucceedsWithTheRightDetails()
		{
			var account = mFixture.Server.Store.AccountByName("jane@example.com");
			var before = account.PasswordHash;
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			ChangePassword("Sample123", "Sample456");
			Assert.NotEqual(before, account.PasswordHash);
			ChangePassword("Sample456", "Sample123");
			// Changing to Sample456 and back must leave the stored hash exactly as it was before.
			Assert.Equal(before, account.PasswordHash);
		}

		/// From the landing or login screen: jane's login with pPassword is refused with pMessage.
		static void LogInFails(string pPassword, string pMessage)
		{
			if (AndroidHost.Current is LandingActivity)
			{
				AndroidHost.Tap("login_btn_login");
			}
			Steps.Until(() => AndroidHost.Current is LoginActivity);
			AndroidHost.Type("et_username", "jane@example.com");
			AndroidHost.Type("et_password", pPassword);
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_login");
			Shows(pMessage);
			AndroidHost.Tap("button1");
		}

		[Fact]
		public void DeleteTheProfileNeedsAReasonAndLogsOut()
		{
			var account = mFixture.Server.Store.AccountByName("jane@example.com");
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Tap("btn_deleteUser");
			// The Delete button stays disabled until a reason is typed.
			Shows(Messages.usr_account_delete_prompt, "button2 \"Delete\" (disabled)");
			AndroidHost.Type("EditText", "Moving away");
			AndroidHost.Tap("button2");
			try
			{
				Steps.Until(() => AndroidHost.Current is LoginActivity || AndroidHost.Current is LandingActivity);
				Assert.True(account.Deleted);
				LogInFails("Sample123", "The user name or password is incorrect.");
			}
			finally
			{
				account.Deleted = false;
				// jane is undeleted and linked to company 212 again, so later tests can log in
				// there.
				account.CompanyIds.Add(212);
			}
		}
			[Fact]
		public void BrowsePackagesAndClasses()
		{
			AndroidHost.Item("tlIcon", 2);
			// Item 2 of the categories list lists the packages.
			AndroidHost.Item("listview", 2);
			Shows("Haircut 5-pack", "Five haircuts", "$180.00");
			AndroidHost.Item("packages_list", 0);
			Steps.Until(() => AndroidHost.Current is not HomeActivity);
			Shows("Five haircuts, use them within a year.");
			AndroidHost.Tap("btnIncludedItems");
			Shows("textView_listDescription \"5 x Haircut\"", "One haircut per visit.", "Use the five haircuts within one year of purchase.");
			AndroidHost.Back();
			AndroidHost.Back();
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			AndroidHost.Item("tlIcon", 4);
			Shows("Evening Yoga");
			AndroidHost.Item("lvClasses", 1);
			Shows("One hour of gentle yoga.", "Uptown", "$20.00", "Book Class");
			AndroidHost.Back();
		}
			[Fact]
		public void MyPackagesListsWhatWasBought()
		{
			// Package 601 is deep-copied through JSON, so the purchase fields set next leave the
			// store's catalogue entry unchanged. It is marked active, with five of five services
			// left.
			var bought = Newtonsoft.Json.JsonConvert.DeserializeObject<TelleLio.Models.Models.BIPackage>(Newtonsoft.Json.JsonConvert.SerializeObject(mFixture.Server.Store.Packages.First(p => p.PackageId == 601)));
			(bought.PackageType, bought.UserId, bought.PackagePurchaseId, bought.IsPurchased, bought.PackagePurchaseStatus, bought.PurchaseDate, bought.PurchaseExpirationDate) = ("Package", 1001, 99001, true, "Active", DateTime.Now, DateTime.Today.AddYears(1));
			(bought.Services[0].NumberAvailable, bought.TotalServicesIncluded) = (5, 5);
			mFixture.Server.Store.Purchases.Add(bought);
			// A second one whose payment is past due is listed after it.
			var pastDue = Newtonsoft.Json.JsonConvert.DeserializeObject<TelleLio.Models.Models.BIPackage>(Newtonsoft.Json.JsonConvert.SerializeObject(bought));
			(pastDue.PackagePurchaseId, pastDue.PackagePurchaseStatus) = (99002, "PastDue");
			mFixture.Server.Store.Purchases.Add(pastDue);
			try
			{
				// The login comes after both purchases are added to the store. My Packages is then
				// drawer position 4.
				Steps.LogIn();
				Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
				Menu(4);
				Shows("Haircut 5-pack", "ACTIVE", "Expires: Expires one year after purchase", "PAST DUE");
				// Its "book" opens the wizard for the package's haircut.
				AndroidHost.Item("lvPackages", 0);
				Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
				AndroidHost.Tap("btnBookService");
				Steps.Until(() => AndroidHost.Current is WizardActivity);
				Shows("navTitle \"Choose Staff\"");
				AndroidHost.Tap("imgBtnClose");
				// Closing the wizard asks for confirmation. button1 confirms, and the package
				// detail shows again.
				AndroidHost.Tap("button1");
				Steps.Until(() => AndroidHost.Screen().StartsWith("[PackageDetailActivity]"));
				AndroidHost.Back();
				AndroidHost.Back();
			}
			finally
			{
				mFixture.Server.Store.Purchases.Remove(bought);
				mFixture.Server.Store.Purchases.Remove(pastDue);
			}
		}
	
		[Fact]
		public void ProfilePhotoFromTheGalleryIsUploaded()
		{
			var user = mFixture.Server.Store.AccountByName("jane@example.com").User;
			var photo = System.IO.Path.GetTempFileName();
			// A temporary file receives fixed bytes from a Base64 string and answers the gallery
			// pick.
			System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
			try
			{
				Menu(0);
				AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
				AndroidHost.Tap("iv_profile");
				AndroidHost.AnswerPick(photo);
				AndroidHost.Tap("btn_updateUser");
				Shows("Your profile has been saved.");
				// The server keeps the photo as Base64, so a non-empty decode shows that the
				// upload reached it.
				Assert.NotEmpty(Convert.FromBase64String(user.Photo));
			}
			finally
			{
				user.Photo = null;
				System.IO.File.Delete(photo);
			}
		}

		[Fact]
		public void TermsOpenFromRegistrationAndClose()
		{
			// Registration is opened from the login screen. Closing the terms returns to it with
			// its chkTerms box.
			Steps.LogOut();
			AndroidHost.Tap("login_btn_register");
			AndroidHost.Tap("tvTermsAndConditions");
			Steps.Until(() => AndroidHost.Current is TermsActivity);
			Shows(Labels.common_termsAndConditions, "Terms of Use");
			AndroidHost.Tap("btnClose");
			Steps.Until(() => AndroidHost.Current is not TermsActivity);
			Assert.Contains("chkTerms", AndroidHost.Screen());
		}

		[Fact]
		public void VariablePricesOpenInTheWebViewer()
		{
			AndroidHost.Item("tlIcon", 2);
			AndroidHost.Item("listview", 0);
			Shows("btnShowVariablePriceLinks");
			AndroidHost.Tap("btnShowVariablePriceLinks");
			Steps.Until(() => AndroidHost.Current is WebViewerActivity);
			// The web view's URL is read through AndroidHost.Run. It must be the fixture server's
			// variable pricing page for type 1 and id 102.
			Assert.Equal(mFixture.Server.Url + "Book/VariablePricing?pType=1&pId=102", AndroidHost.Run(() => AndroidHost.Current.FindViewById<Android.Webkit.WebView>(Resource.Id.webview).Url));
			AndroidHost.Tap("isBack");
			Steps.Until(() => AndroidHost.Current is HomeActivity);
		}

		[Fact]
		public void TheDeviceLanguageGoesWithEachRequest()
		{
			Steps.LogOut();
			// With the French Canadian locale, the failed login comes back in French. finally puts
			// en-CA back for the tests after it.
			AndroidHost.Run(() => Java.Util.Locale.SetDefault(new Java.Util.Locale("fr", "CA")));
			try
			{
				LogInFails("Wrong123", "Le nom d'utilisateur ou le mot de passe est incorrect.");
			}
			finally
			{
				AndroidHost.Run(() => Java.Util.Locale.SetDefault(new Java.Util.Locale("en", "CA")));
			}
		}
	}
}
