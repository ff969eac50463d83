using System.Linq;
using Android.Host;
using TelleLio.Models.Models;
using TelleLio.AndroidNS;
using Xunit;
using static TelleLio.Tests.Steps;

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

		/// The wizard to the first free time, a special request, then the review page with the reserved quote.
		static void WizardToReview(string pRequest, bool pAddOn = false)
		{
			Steps.BookingWizard(pAddOn: pAddOn);
			WaitFor("etContentArea");
			AndroidHost.Type("etContentArea", pRequest);
			AndroidHost.Back();
			AndroidHost.Tap("btnSubmit");
			WaitFor("btnBookAndPay");
		}

		[Fact]
		public void BookAnAppointmentThroughTheWizard()
		{
			// With no payment method chosen, a slot taken meanwhile is refused with the server's reason.
			WizardToReview("Taken");
			var st = fixture.Server.Store;
			var block = new BIAppointment { AppointmentId = 990501, StatusId = 2 };
			lock (st.Sync)
			{
				var i = st.Quotes.Last(q => !q.IsBooked).Items[0];
				(block.EmployeeId, block.AppointmentDate, block.StartTime, block.EndTime) = (i.EmployeeId ?? 0, i.RequestedDate.Date, i.RequestedDate.TimeOfDay, i.EndTime ?? default);
				st.Appointments.Add(block);
			}
			AndroidHost.Tap("btnBook");
			WaitFor("The selected time is no longer available.");
			lock (st.Sync) { st.Appointments.Remove(block); st.Quotes.RemoveAll(q => !q.IsBooked); }
			WizardToReview("Short on the sides please", true);
			var screen = AndroidHost.Screen();
			Assert.Contains("tvWhatDetail \"Haircut\"", screen);
			Assert.Contains("tvSpecialRequest \"Short on the sides please\"", screen);
			Assert.Contains("pricing_row_right \"$56.50\"", screen);
			lock (fixture.Server.Store.Sync) { Assert.Contains(fixture.Server.Store.Quotes, q => !q.IsBooked && q.Items.Any(i => i.ServiceId == 101)); }
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			Assert.Contains("Your appointment is confirmed.", AndroidHost.Screen());
			lock (fixture.Server.Store.Sync)
			{
				var a = fixture.Server.Store.Appointments.Last();
				Assert.Equal(("Haircut", "Short on the sides please", 2L, "Wash"), (a.ServiceName, a.SpecialRequest, a.StatusId, a.PurchasedAddOns.Single().Name));
				Assert.True(a.Quote.IsBooked);
			}
			AndroidHost.Tap("btnClose");
			// Its entry in the activity history opens the appointment.
			WaitFor("tlIcon", true);
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 2);
			WaitFor("Booked Haircut");
			AndroidHost.Item("fragment_activityhistory_lsv", int.Parse(System.Text.RegularExpressions.Regex.Match(AndroidHost.Screen(), @"activityhistory_lsv items=(\d+)").Groups[1].Value) - 1); // the newest entry is last
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("tvSpecialRequest \"Short on the sides please\""));
			AndroidHost.Back();
		}
	
		/// Book and pay with the saved default card: declined first (the code's non-payment path), then paid.
		[Fact]
		public void BookAndPayWithASavedCardDeclinedThenPaid()
		{
			var st = fixture.Server.Store;
			var jane = st.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			lock (st.Sync) { st.Cards[jane] = new() { new() { CardId = "card_a", Last4 = "4242", Brand = "Visa", ExpiryMonth = 12, ExpiryYear = 2030, IsDefault = true } }; }
			try
			{
				foreach (var paid in new[] { false, true })
				{
					lock (st.Sync) { st.ChargesPaid = paid; }
					WizardToReview("Card " + paid);
					AndroidHost.Item("lvRows", 3);
					Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
					WaitFor("4242");
					AndroidHost.Item("lvItems", 0);
					WaitFor("pricing_row_details \"Visa \u2022\u2022\u2022\u2022 4242\"");
					AndroidHost.Tap("btnBookAndPay");
					WaitFor("$45.20");
					AndroidHost.Tap("button2");
					WaitFor(paid ? "Your appointment is confirmed." : "title \"Payment Not Processed\"");
					AndroidHost.Tap(paid ? "btnClose" : "button1");
					lock (st.Sync) { var a = st.Appointments.Last(); Assert.Equal((paid ? 2L : 5L, paid ? 45.20m : 0m), (a.StatusId, a.PaidAmount)); }
				}
			}
			finally
			{
				lock (st.Sync) { st.ChargesPaid = false; st.Cards.Remove(jane); }
				SharedCore.Helpers.DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth).Wait();
			}
		}

		/// On the review page an unknown promo code is refused, SPRING10 takes 10% off; booking claims the coupon on the server.
		[Fact]
		public void BookWithAPromoCode()
		{
			WizardToReview("Promo");
			AndroidHost.Tap("pricing_btn_promocode");
			foreach (var (code, shown) in new[] { ("NOPE", "\"The promo code is not valid.\""), ("SPRING10", "\"'SPRING10' applied successfully!\"") })
			{
				WaitFor("pricing_et_promocode_value", true);
				AndroidHost.Type("pricing_et_promocode_value", code);
				AndroidHost.Back();
				AndroidHost.Tap("pricing_btn_promocode_apply");
				WaitFor(shown, true);
			}
			Assert.Contains("pricing_row_right \"-$4.00\"", AndroidHost.Screen());
			Assert.Contains("pricing_row_right \"$40.68\"", AndroidHost.Screen());
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			AndroidHost.Tap("btnClose");
			var st = fixture.Server.Store;
			Steps.Until(() => { lock (st.Sync) { return st.CouponUses.Count > 0; } });
			BIAppointment a;
			lock (st.Sync) { a = st.Appointments.Last(); Assert.Equal((901L, 40.68m, 1), (a.AppliedDiscount.DiscountId, a.Total, st.CouponUses.Values.Single())); }
			// The appointment's page shows the price before the code, the $4.00 it took off and the code's row.
			OpenAppointment(a);
			WaitFor("pricing_row_left \"PROMO\"", true);
			Assert.Contains("LoadingButton \"SPRING10\"", AndroidHost.Screen());
			Assert.Contains("pricing_row_right \"-$4.00\"", AndroidHost.Screen());
			Assert.Contains("pricing_row_right \"$40.00\"", AndroidHost.Screen());
			AndroidHost.Back();
		}

		/// A colour added to the review page beside the haircut; removing the haircut's add-on keeps both services.
		[Fact]
		public void AddAServiceThenRemoveAnAddOnOnTheReview()
		{
			WizardToReview("Two", true);
			AndroidHost.Tap("btnAddService");
			WaitFor("Hair", true);
			AndroidHost.Item("listview", 0);
			Until(() => AndroidHost.Screen() is var s && s.Contains("lvCategories items=") && !s.Contains("lvCategories items=0"));
			AndroidHost.Item("lvCategories", 1);
			Until(() => AndroidHost.Screen() is var s && s.Contains("lv_awdatetime_datetimelist items=") && !s.Contains("lv_awdatetime_datetimelist items=0"));
			AndroidHost.Item("lv_awdatetime_datetimelist", 0);
			WaitFor("tvWhatDetail \"Colour\"");
			AndroidHost.Tap("btnClose");
			WaitFor("Removed Wash");
			Assert.Contains("tvWhatDetail \"Colour\"", AndroidHost.Screen());
			lock (fixture.Server.Store.Sync) { fixture.Server.Store.Quotes.RemoveAll(q => !q.IsBooked); }
		}

		/// A manicure for two spots with a photo in its special request; the server books and prices both spots.
		[Fact]
		public void BookAManicureForTwoWithAPhoto()
		{
			NewBooking(1, 0);
			WaitFor("nsQty items=4");
			AndroidHost.Item("nsQty", 1);
			AndroidHost.Tap("btnDone");
			WaitFor("lvAddOns");
			AndroidHost.Tap("btnDone");
			WaitFor("Bea Lane");
			AndroidHost.Item("lv_awdatetime_datetimelist", 0);
			WaitFor("tvInstructions \"Add a photo of a design you like.\"");
			AndroidHost.Type("etContentArea", "Like this");
			AndroidHost.Back();
			AndroidHost.Tap("ImageView");
			AndroidHost.Tap("button2");
			AndroidHost.AnswerPick(PostsTests.PngFile());
			AndroidHost.Tap("btnSubmit");
			WaitFor("tvWhatDetail \"Manicure x 2 spots\"");
			Assert.Contains("ivSpecialRequest", AndroidHost.Screen());
			Assert.Contains("pricing_row_right \"$50.00\"", AndroidHost.Screen());
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			var st = fixture.Server.Store;
			BIAppointment a;
			lock (st.Sync)
			{
				a = st.Appointments.Last();
				Assert.Equal(("Manicure", 2, 50m, "Like this"), (a.ServiceName, a.Qty, a.Price, a.SpecialRequest));
				Assert.Single(st.Photos["APPT" + a.AppointmentId]);
			}
			// The booked appointment's page opens the request with its uploaded photo.
			AndroidHost.Tap("btnClose");
			OpenAppointment(a);
			WaitFor("ivSpecialRequest");
			AndroidHost.Tap("llSpecialRequest");
			Steps.Until(() => AndroidHost.Current is SpecialRequestActivity);
			AndroidHost.Back();
			AndroidHost.Back();
			lock (st.Sync) { st.Appointments.Remove(a); }
		}

		/// A blow-dry at the customer's address; the address is found (in the mobile area) and the booking is mobile.
		[Fact]
		public void BookABlowDryAtHome()
		{
			NewBooking(0, 2);
			WaitFor("Mobile Service");
			AndroidHost.Item("lvLocations", 1);
			WaitFor("etAddress1");
			AndroidHost.Type("etAddress1", "1 Main Street");
			AndroidHost.Type("etCity", "Toronto");
			AndroidHost.Type("etPostal", "M5V 1A1");
			AndroidHost.Back();
			AndroidHost.Tap("btnCheckMobile");
			WaitFor("title \"Within Service Area\"");
			AndroidHost.Tap("button2");
			WaitFor("Alex Stone");
			// The address takes the street result's coordinates, not those of the broader city result after it.
			Assert.Equal(43.6426, AndroidHost.Run(() => ((WizardActivity)AndroidHost.Current).mRequestItem.MobileAddress.Latitude));
			AndroidHost.Item("lv_awdatetime_datetimelist", 0);
			WaitFor("btnBook");
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			var st = fixture.Server.Store;
			lock (st.Sync)
			{
				var a = st.Appointments.Last();
				Assert.Equal(("Blow-dry", true, "Toronto"), (a.ServiceName, a.IsMobile, a.MobileAddress?.City));
				st.Appointments.Remove(a);
			}
			AndroidHost.Tap("btnClose");
		}

		/// Books a haircut (with the Wash add-on if asked) through the wizard and returns the server's appointment, back on Home.
		TelleLio.Models.Models.BIAppointment BookHaircut(string pRequest, bool pAddOn = false)
		{
			WizardToReview(pRequest, pAddOn);
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			AndroidHost.Tap("btnClose");
			lock (fixture.Server.Store.Sync) { return fixture.Server.Store.Appointments.Last(); }
		}

		/// The booked appointment (with an add-on row above the buttons) and its pricing, a reschedule to another time, then a cancel.
		[Fact]
		public void ViewRescheduleAndCancelAnAppointment()
		{
			var appt = BookHaircut("Fringe too", true);
			OpenAppointment(appt);
			var screen = AndroidHost.Screen();
			Assert.Contains("tvSpecialRequest \"Fringe too\"", screen);
			Assert.Contains("tvName \"Wash\"", screen);
			Assert.Contains("pricing_row_right \"$56.50\"", screen);
			var start = appt.StartTime;
			AndroidHost.Tap("btnReschedule");
			AndroidHost.Tap("button2");
			WaitFor("Alex Stone");
			AndroidHost.Item("lv_awdatetime_datetimelist", int.Parse(System.Text.RegularExpressions.Regex.Match(AndroidHost.Screen(), @"datetimelist items=(\d+)").Groups[1].Value) - 1);
			WaitFor("tvWhatDetail \"Haircut");
			AndroidHost.Tap("btnReschedule");
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			lock (fixture.Server.Store.Sync) { Assert.Equal(start, appt.PreviousSettings?.StartTime); Assert.NotEqual(start, appt.StartTime); }
			WaitFor(System.DateTime.Today.Add(appt.StartTime).ToString("h:mm tt") + " - " + System.DateTime.Today.Add(appt.EndTime).ToString("h:mm tt"));
			AndroidHost.Tap("btnCancel");
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is HomeActivity);
			lock (fixture.Server.Store.Sync) { Assert.Equal(5L, appt.StatusId); }
		}

		/// A past appointment from History, rated and reviewed; the tip asks how to pay.
		[Fact]
		public void RateAndReviewAPastAppointment()
		{
			var appt = BookHaircut("Rate me");
			lock (fixture.Server.Store.Sync) { appt.AppointmentDate = System.DateTime.Today.AddDays(-1); }
			WaitFor("tlIcon", true);
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 3);
			WaitFor("tvApptService \"Haircut x 1 spot\"");
			AndroidHost.Item("lsvHistory", 1);
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("btnReviewAppt"));
			AndroidHost.Tap("btnReviewAppt");
			Steps.Until(() => AndroidHost.Current is RateAppointmentActivity);
			Assert.DoesNotContain("tvTipTier2Dollar", AndroidHost.Screen());
			AndroidHost.Tap("UpvoteImageView4");
			AndroidHost.Type("etContentArea", "Lovely cut");
			AndroidHost.Back();
			AndroidHost.Tap("btnSubmit");
			WaitFor("tvSubmittedMessage");
			System.Threading.Thread.Sleep(1500);
			Assert.DoesNotContain("[toast]", AndroidHost.Screen());
			lock (fixture.Server.Store.Sync) { var r = fixture.Server.Store.Reviews.Single(x => x.AppointmentId == appt.AppointmentId); Assert.Equal((4m, "Lovely cut"), (r.Rating, r.Comments)); }
			Assert.Contains("tvTipTier2Dollar \"$6.00\"", AndroidHost.Screen());
			AndroidHost.Tap("tvTipTier2Percentage");
			AndroidHost.Tap("btnSubmitTip");
			WaitFor("title \"Tip $6.00\"");
			AndroidHost.Tap("button3");
			AndroidHost.Back();
			// The appointment's page shows the review: its stars and comment.
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			WaitFor("tvRatingComment \"\"Lovely cut\"\"");
		}
	}
}
