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
			WaitFor("tlIcon");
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
	
		/// Books a haircut through the wizard and returns the server's appointment, back on Home.
		TelleLio.Models.Models.BIAppointment BookHaircut(string pRequest)
		{
			WizardToReview(pRequest);
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			AndroidHost.Tap("btnClose");
			lock (fixture.Server.Store.Sync) { return fixture.Server.Store.Appointments.Last(); }
		}

		/// From Home: the Appointments tab, the appointment's day on the calendar, then its row (found by its start time).
		static void OpenAppointment(TelleLio.Models.Models.BIAppointment pAppt)
		{
			Steps.Until(() => AndroidHost.Screen() is var s && s.Contains("tlIcon") && !s.Contains("[dialog"));
			AndroidHost.Item("tlIcon", (int)HomeTabs.Appointments);
			WaitFor("gvCalendar");
			var day = pAppt.AppointmentDate;
			AndroidHost.Item("gvCalendar", (int)new System.DateTime(day.Year, day.Month, 1).DayOfWeek + day.Day - 1);
			var time = "tvStartTime \"" + System.DateTime.Today.Add(pAppt.StartTime).ToString("h:mm tt") + "\"";
			WaitFor(time);
			var rows = AndroidHost.Screen().Split('\n').SkipWhile(l => !l.Contains("lvMyAppts")).Skip(1).TakeWhile(l => l.StartsWith("                  ")).ToList();
			AndroidHost.Item("lvMyAppts", rows.Take(rows.FindIndex(l => l.Contains(time))).Count(l => !l.StartsWith("                   ")) - 1);
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("tvWhatDetail"));
		}

		/// Job 10: the booked appointment's details and pricing, a reschedule to another time, then a cancel.
		[Fact]
		public void ViewRescheduleAndCancelAnAppointment()
		{
			var appt = BookHaircut("Fringe too");
			OpenAppointment(appt);
			var screen = AndroidHost.Screen();
			Assert.Contains("tvSpecialRequest \"Fringe too\"", screen);
			Assert.Contains("pricing_row_right \"$45.20\"", screen);
			var start = appt.StartTime;
			AndroidHost.Tap("btnReschedule");
			AndroidHost.Tap("button2");
			WaitFor("lv_awdatetime_datetimelist");
			AndroidHost.Item("lv_awdatetime_datetimelist", 1);
			WaitFor("btnReschedule");
			AndroidHost.Tap("btnReschedule");
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			lock (fixture.Server.Store.Sync) { Assert.Equal(start, appt.PreviousSettings?.StartTime); Assert.NotEqual(start, appt.StartTime); }
			WaitFor(System.DateTime.Today.Add(appt.StartTime).ToString("h:mm tt") + " - ");
			AndroidHost.Tap("btnCancel");
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			lock (fixture.Server.Store.Sync) { Assert.Equal(5L, appt.StatusId); }
		}

		/// Jobs 10 and 15: a past appointment from History, rated and reviewed; the tip asks how to pay.
		[Fact]
		public void RateAndReviewAPastAppointment()
		{
			var appt = BookHaircut("Rate me");
			lock (fixture.Server.Store.Sync) { appt.AppointmentDate = System.DateTime.Today.AddDays(-1); }
			Steps.Until(() => AndroidHost.Screen() is var s && s.Contains("tlIcon") && !s.Contains("[dialog"));
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 3);
			WaitFor("tvApptService \"Haircut x 1 spot\"");
			AndroidHost.Item("lsvHistory", 1);
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("btnReviewAppt"));
			AndroidHost.Tap("btnReviewAppt");
			Steps.Until(() => AndroidHost.Current is RateAppointmentActivity);
			Assert.Contains("tvTipTier2Dollar \"$6.00\"", AndroidHost.Screen());
			AndroidHost.Tap("UpvoteImageView4");
			AndroidHost.Type("etContentArea", "Lovely cut");
			AndroidHost.Back();
			AndroidHost.Tap("btnSubmit");
			WaitFor("tvSubmittedMessage");
			lock (fixture.Server.Store.Sync) { var r = fixture.Server.Store.Reviews.Single(x => x.AppointmentId == appt.AppointmentId); Assert.Equal((4m, "Lovely cut"), (r.Rating, r.Comments)); }
			AndroidHost.Tap("tvTipTier2Percentage");
			AndroidHost.Tap("btnSubmitTip");
			WaitFor("title \"Tip $6.00\"");
			AndroidHost.Tap("button3");
			AndroidHost.Back();
		}
	}
}
