using System;
using System.Collections.Generic;
using System.Linq;
using Android.Host;
using TelleLio.AndroidNS;
using TelleLio.Models.Models;
using Xunit;

namespace TelleLio.Tests
{
	/// Acting on an existing appointment: approve, add-ons, pay what is due and the tip payment.
	[Collection("app")]
	public class AppointmentActionsTests
	{
		readonly AppFixture fixture;
		Server.Store St => fixture.Server.Store;

		public AppointmentActionsTests(AppFixture pFixture)
		{
			fixture = pFixture;
		}

		static void WaitFor(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));

		/// Logs jane in and gives her a haircut with Alex pDays from today (status pStatus) on the server.
		BIAppointment Appointment(long pStatus, int pDays = 60)
		{
			Steps.LogIn();
			lock (St.Sync)
			{
				var jane = St.Accounts.First(x => x.User.Email == "jane@example.com").User.UserId;
				var a = new BIAppointment { AppointmentId = St.NextId(), AppointmentGuid = Guid.NewGuid(), CompanyId = St.Company.CompanyId, CustomerId = jane, CreatedOn = DateTime.Now, IsServiceAppointment = true,
					ServiceId = 101, ServiceName = "Haircut", EmployeeId = 301, LocationId = 1, AppointmentDate = DateTime.Today.AddDays(pDays), StartTime = TimeSpan.FromHours(9), EndTime = TimeSpan.FromHours(9.75), Qty = 1,
					PurchasedAddOns = new List<BIAddOn>(), CancellationOptions = St.ServiceById(101).CancellationOptions, Quote = null, StatusId = pStatus, Price = 40, Tax = 5.2m, Total = 45.2m, Balance = 45.2m, CompanyTaxPercent = 13 };
				St.Appointments.Add(a);
				return a;
			}
		}

		static void Open(BIAppointment pAppt)
		{
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog "));
			AndroidHost.Run(() => AppointmentDetailActivity.OpenActivity(AndroidHost.Current, pAppt.AppointmentId));
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("tvWhatDetail"));
		}

		/// jane's seeded colour, moved by the business and waiting for her (status 3), is listed on Home; accepting it books it at its price.
		[Fact]
		public void ApproveAnEditedAppointment()
		{
			var appt = St.Appointments.First(x => x.AppointmentId == 5002);
			Steps.LogIn();
			try
			{
				WaitFor("tvApptService \"Colour x 1 spot\"");
				var rows = AndroidHost.Screen().Split('\n').SkipWhile(l => !l.Contains("listView_Appointments")).Skip(1).Where(l => l.StartsWith("                LinearLayout") || l.Contains("Colour x 1 spot")).ToList();
				AndroidHost.Item("listView_Appointments", rows.FindIndex(l => l.Contains("Colour")) - 1);
				Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("btnApprove"));
				Assert.DoesNotContain("btnAftercare \"", AndroidHost.Screen());
				Assert.DoesNotContain("btnForm \"", AndroidHost.Screen());
				AndroidHost.Tap("btnApprove");
				Steps.Until(() => appt.StatusId == 2);
				Steps.Until(() => !AndroidHost.Screen().Contains("btnApprove"));
				// The page is repriced from the returned appointment's quote.
				Assert.Contains("pricing_row_right \"$135.60\"", AndroidHost.Screen());
				AndroidHost.Back();
			}
			finally
			{
				lock (St.Sync) { appt.StatusId = 3; }
			}
		}

		/// The "+ Choose Add-ons" row offers the service's add-ons that take no extra time; the one added is priced by the server.
		[Fact]
		public void AddAnAddOnToABookedAppointment()
		{
			var appt = Appointment(2);
			Open(appt);
			AndroidHost.Tap("TextView");
			WaitFor("tvName \"Hair serum\"");
			AndroidHost.Tap("btnAdd");
			AndroidHost.Tap("btnDone");
			AndroidHost.Tap("button2");
			Steps.Until(() => appt.PurchasedAddOns.Any(x => x.AddOnId == 204));
			WaitFor("pricing_row_right \"$54.24\"");
			Assert.Equal(54.24m, appt.Total);
			AndroidHost.Back();
		}

		/// Gives jane a saved card, opens the appointment, chooses the card on the PAYMENT row and taps Pay: the tip is offered first.
		void TapPay(BIAppointment pAppt)
		{
			lock (St.Sync) { St.Cards[pAppt.CustomerId] = new List<BIUserPayment> { new() { CardId = "card_t", Last4 = "4242", Brand = "Visa", ExpiryMonth = 12, ExpiryYear = 2030, IsDefault = true } }; }
			SharedCore.Helpers.DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth).Wait();
			Open(pAppt);
			AndroidHost.Item("lvRows", 3);
			PickCard();
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			AndroidHost.Tap("btnPay");
			WaitFor("title \"Add Tip\"");
		}

		static void PickCard()
		{
			Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
			WaitFor("4242");
			AndroidHost.Item("lvItems", 0);
		}

		/// Taps Pay on a new booked appointment with a saved card, runs pSteps, then forgets the card and paid charges.
		void WithPay(Action<BIAppointment> pSteps)
		{
			var appt = Appointment(2);
			try
			{
				TapPay(appt);
				pSteps(appt);
				AndroidHost.Back();
			}
			finally
			{
				lock (St.Sync) { St.Cards.Remove(appt.CustomerId); St.ChargesPaid = false; }
				SharedCore.Helpers.DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth).Wait();
			}
		}

		/// Pay on a booked appointment with a balance: the tip is put off, the payment confirmed, and the server declines the card.
		[Fact]
		public void PayWhatIsDueDeclined() => WithPay(appt =>
		{
			AndroidHost.Tap("button1");
			WaitFor("message \"You are about to pay $45.20. Continue?\"");
			AndroidHost.Tap("button2");
			WaitFor("message \"" + BookItCore.AppLocalization.Messages.common_pleaseTryAgainLater + "\"");
			AndroidHost.Tap("button1");
			lock (St.Sync) { Assert.Contains(St.Charges, c => c.Kind == "appointment" && c.RefId == appt.AppointmentId && c.Amount == 45.2m && !c.Paid); Assert.Equal(0m, appt.PaidAmount); }
		});

		/// Add tip from the pay prompt: the rate screen in tip mode, a tier, then the saved card chosen instead of PayPal; with charges paid the server keeps the tip.
		[Fact]
		public void PayATipWithTheSavedCard() => WithPay(appt =>
		{
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is RateAppointmentActivity);
			AndroidHost.Tap("tvTipTier2Percentage");
			AndroidHost.Tap("btnSubmitTip");
			WaitFor("title \"Tip $6.00\"");
			AndroidHost.Tap("button2");
			PickCard();
			WaitFor("button1 \"Yes, Pay with ****4242\"");
			lock (St.Sync) { St.ChargesPaid = true; }
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			lock (St.Sync) { Assert.Contains(St.Charges, c => c.Kind == "gratuity" && c.RefId == appt.AppointmentId && c.Amount == 6m && c.Paid); }
		});

		/// A type-14 push asks jane to confirm her appointment; opening it on Home shows the prompt, and Confirm records the sub status on the server.
		[Fact]
		public void ConfirmTheAppointmentFromItsPush()
		{
			var appt = Appointment(2);
			var b = new Firebase.Messaging.RemoteMessage.Builder("app");
			foreach (var (k, v) in new[] { ("notificationType", "14"), ("appointmentId", appt.AppointmentId.ToString()), ("subject", "Tomorrow"), ("body", "Please confirm"), ("canCancel", "true") }) { b.AddData(k, v); }
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog "));
			AndroidHost.Run(() => Firebase.Messaging.FirebaseMessagingService.Deliver(Android.App.Application.Context, b.Build()));
			AndroidHost.OpenNotification(AndroidHost.Notifications.Count - 1);
			WaitFor("message \"Please confirm\"");
			AndroidHost.Tap("button2");
			WaitFor("message \"" + BookItCore.AppLocalization.Messages.substatus_confirmed_success + "\"");
			AndroidHost.Tap("button1");
			Assert.True(appt.ConfirmationReceived);
		}
	}
}
