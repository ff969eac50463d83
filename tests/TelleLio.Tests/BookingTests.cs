using System.Linq;
using Android.Host;
using TelleLio.AndroidNS;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>Booking jobs: the appointment wizard from the Appointments tab, against the server stand-in.</summary>
	[Collection("app")]
	public class BookingTests
	{
		readonly AppFixture fixture;

		public BookingTests(AppFixture pFixture)
		{
			fixture = pFixture;
		}

		static void WaitFor(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));

		/// Logs in with company 212 chosen (as the business screens leave it) and opens the wizard from the Appointments tab.
		static void OpenWizard()
		{
			AndroidHost.Run(() => TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample", 212, "CA", Android.App.Application.Context));
			Steps.LogIn();
			AndroidHost.Item("tlIcon", (int)HomeTabs.Appointments);
			AndroidHost.Tap("ivAddAppointment");
			Steps.Until(() => AndroidHost.Current is WizardActivity);
		}

		/// Category, service, location, staff, first free time, special request, then the review page with the reserved quote.
		static void WizardToReview(string pRequest)
		{
			OpenWizard();
			WaitFor("Hair");
			AndroidHost.Item("listview", 0);
			WaitFor("Haircut");
			AndroidHost.Item("lvCategories", 0);
			WaitFor("Downtown");
			AndroidHost.Item("lvLocations", 0);
			WaitFor("tvEmployeeName \"Alex\"");
			AndroidHost.Item("lvThinList", 0);
			WaitFor("Alex Stone");
			AndroidHost.Item("lv_awdatetime_datetimelist", 0);
			WaitFor("etContentArea");
			AndroidHost.Type("etContentArea", pRequest);
			AndroidHost.Back();
			AndroidHost.Tap("btnSubmit");
			WaitFor("btnBookAndPay");
		}

		[Fact]
		public void BookAnAppointmentThroughTheWizard()
		{
			WizardToReview("Short on the sides please");
			var screen = AndroidHost.Screen();
			Assert.Contains("tvWhatDetail \"Haircut\"", screen);
			Assert.Contains("tvSpecialRequest \"Short on the sides please\"", screen);
			Assert.Contains("pricing_row_right \"$45.20\"", screen);
			lock (fixture.Server.Store.Sync) { Assert.Contains(fixture.Server.Store.Quotes, q => !q.IsBooked && q.Items.Any(i => i.ServiceId == 101)); }
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			Assert.Contains("Your appointment is confirmed.", AndroidHost.Screen());
			lock (fixture.Server.Store.Sync)
			{
				var a = fixture.Server.Store.Appointments.Last();
				Assert.Equal(("Haircut", "Short on the sides please", 2L), (a.ServiceName, a.SpecialRequest, a.StatusId));
				Assert.True(a.Quote.IsBooked);
			}
			AndroidHost.Tap("btnClose");
		}
	}
}
