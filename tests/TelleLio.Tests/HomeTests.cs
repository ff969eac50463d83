using Android.Host;
using BookItCore.AppLocalization;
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
			AndroidHost.Run(() => StaticPreferences.SaveBusinessSettings("Sample Salon", 212, "Canada", Android.App.Application.Context));
			Steps.LogIn();
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
		}

		static void Menu(int pItem)
		{
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", pItem);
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
			Shows("Welcome, Jane", "120 Points", "Spring promo", "Styling lookbook", "Braiding tutorial", "Caring for coloured hair", "No upcoming appointments");
			AndroidHost.Tap("llQuickNav");
			Shows("Jane Doe", "Referral Code: JANE1001", "Downtown", "Account", "Feedback", "Log Out");
			AndroidHost.Back();
			Assert.DoesNotContain("Referral Code", AndroidHost.Screen());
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
			Shows("Haircut\\nA cut and style", "45 min  $40.00", "Book Appointment");
		}

		[Fact]
		public void ChangePasswordChecksTheCurrentAndTheRepeat()
		{
			Menu(0);
			AndroidHost.Tap("fragment_account_submenu_rl_account_profile");
			AndroidHost.Tap("rl_password");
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
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
			Assert.Equal("Janet", mFixture.Server.Store.AccountByName("jane@example.com").User.FirstName);
			AndroidHost.Type("et_firstname", "Jane");
			AndroidHost.Tap("btn_updateUser");
			Shows("Your profile has been saved.");
		}
	}
}
