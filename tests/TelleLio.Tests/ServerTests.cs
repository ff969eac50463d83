/*
 * Calls WebHandler.Instance and the SignalR chat hub directly, with no screens, against the
 * fixture's server. Each test signs up a new customer through SignUp, whose session also becomes
 * BookItApp.Auth, and BookFirstSlot books that customer's first free Haircut slot tomorrow.
 * Dispose restores the session saved when the test class was made and removes appointments of the
 * signed-up user. The tests cover booking, a declined card payment and chat delivery through the
 * hub.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using SharedCore.AuthServices;
using SharedCore.WebServices;
using TelleLio.AndroidNS;
using TelleLio.Models.Models;
using TelleLio.Models.RequestModels.Impl;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>The app's own WebHandler calls and the chat hub against the server stand-in; each test signs up its own customer.</summary>
	[Collection("app")]
	public class ServerTests : IDisposable
	{
		readonly AppFixture mFixture;
		/// <summary>
		/// Captured by the field initializer when xUnit builds the instance for a test, before
		/// SignUp replaces the session.
		/// </summary>
		readonly (LocalAuth Auth, string Token, string Device) mSaved = (BookItApp.Auth, WebServiceBase.AuthToken, WebServiceBase.Device);
		long mUserId;

		public ServerTests(AppFixture pFixture)
		{
			mFixture = pFixture;
		}

		/// <summary>Puts back the app's session and drops this test's bookings, so the screens' tests see the seed.</summary>
		public void Dispose()
		{
			(BookItApp.Auth, WebServiceBase.AuthToken, WebServiceBase.Device) = mSaved;
			lock (mFixture.Server.Store.Sync)
			{
				// mUserId is 0 if SignUp never reached login, in which case this removes
				// appointments with CustomerId 0.
				mFixture.Server.Store.Appointments.RemoveAll(a => a.CustomerId == mUserId);
			}
		}

		/// <summary>Register, activate with the code the server issued, log in; the session becomes the app's.</summary>
		async Task<LocalAuth> SignUp()
		{
			// Eight hex digits of a new GUID make the user name unique per run; the phone gets
			// seven random digits from 1000000 to 9999998.
			var email = "core" + Guid.NewGuid().ToString("N")[..8] + "@example.com";
			var reg = await WebHandler.Instance.RegisterAccount(new RegisterRequest { CompanyId = 212, AccountType = 1, UserName = email, Email = email, Password = LocalAuth.HashPassword("Sample123"), FirstName = "Core", LastName = "Tester", Phone = "555" + Random.Shared.Next(1000000, 9999999) });
			Assert.True(reg.Success, reg.Message);
			// A login before activation must come back with status "NotActivated"; only after
			// Activate does it succeed.
			Assert.Equal("NotActivated", (await WebHandler.Instance.Login(212, email, "Sample123", "device-core", "Android", 1)).Status);
			var code = mFixture.Server.Store.AccountByName(email).ActivationCode;
			// The activation code is read straight from the store and parsed as a number; a
			// non-numeric code would throw FormatException.
			Assert.True((await WebHandler.Instance.Activate(212, email, "Sample123", long.Parse(code))).Success);
			var login = await WebHandler.Instance.Login(212, email, "Sample123", "device-core", "Android", 1);
			Assert.True(login.Success, login.Message);
			mUserId = login.UserId;
			// Installing the session in BookItApp.Auth lets app code use it; Dispose puts the
			// earlier one back.
			BookItApp.Auth = new LocalAuth((Xamarin.Auth.Account)null) { UserName = email, ClearPassword = "Sample123", Password = LocalAuth.HashPassword("Sample123"), CompanyId = 212, UserId = login.UserId, Token = login.Token, DeviceWidth = "1080", DeviceType = "Android" };
			return BookItApp.Auth;
		}

		/// <summary>Books the first open Haircut slot at Downtown tomorrow.</summary>
		static async Task<BIAppointment> BookFirstSlot(LocalAuth pAuth)
		{
			var avail = await WebHandler.Instance.GetAvailability(pAuth, new AvailabilityRequest { ServiceId = 101, LocationId = 1, StartDate = DateTime.Today.AddDays(1), NumberOfDays = 1 });
			Assert.True(avail.Success, avail.Message);
			var slot = avail.Availability.First();
			var booked = await WebHandler.Instance.BookAppointment(pAuth, new BookAppointmentRequest { ServiceId = 101, LocationId = slot.LocationId, EmployeeId = slot.EmployeeId, AppointmentDate = slot.Date, StartTime = slot.StartTime, EndTime = slot.EndTime });
			Assert.True(booked.Success, booked.Message);
			var appt = Assert.Single(booked.Appointments);
			// The booked appointment must match the chosen slot's date, start time and employee.
			Assert.Equal((slot.Date, slot.StartTime, slot.EmployeeId), (appt.AppointmentDate, appt.StartTime, appt.EmployeeId));
			var again = await WebHandler.Instance.GetAvailability(pAuth, new AvailabilityRequest { ServiceId = 101, LocationId = 1, StartDate = DateTime.Today.AddDays(1), NumberOfDays = 1 });
			// Querying again proves the booked slot is no longer offered for that employee and
			// time.
			Assert.DoesNotContain(again.Availability, x => x.EmployeeId == slot.EmployeeId && x.StartTime == slot.StartTime);
			return appt;
		}

		[Fact]
		public async Task RegisterActivateLogInAndBookFromAvailability()
		{
			var auth = await SignUp();
			var appt = await BookFirstSlot(auth);
			var mine = await WebHandler.Instance.GetAppointments(auth);
			Assert.True(mine.Success, mine.Message);
			// The booking may come back as confirmed or pending, so both lists are searched.
			Assert.Contains(mine.Appointments.Concat(mine.PendingAppointments), a => a.AppointmentId == appt.AppointmentId && a.ServiceName == "Haircut");
		}

		[Fact]
		public async Task CardPaymentIsDeclined()
		{
			var auth = await SignUp();
			var appt = await BookFirstSlot(auth);
			var paid = await WebHandler.Instance.PayForAppointment(auth, appt.AppointmentId, 1, "card_visa", "", "", false);
			Assert.False(paid.Success);
			Assert.Equal("PaymentDeclined", paid.SubStatus);
			// The latest charge for this appointment must be unpaid and its balance still above
			// zero.
			Assert.False(mFixture.Server.Store.Charges.Last(c => c.RefId == appt.AppointmentId).Paid);
			Assert.True(mFixture.Server.Store.Appointments.First(a => a.AppointmentId == appt.AppointmentId).Balance > 0);
		}

		[Fact]
		public async Task ChatMessageReachesTheOtherSideThroughTheHub()
		{
			var auth = await SignUp();
			var appt = await BookFirstSlot(auth);
			var customer = new HubConnection(SharedCore.SharedConfig.ChatHubEndpoint);
			var staff = new HubConnection(SharedCore.SharedConfig.ChatHubEndpoint);
			customer.Headers.Add("Company", "212");
			customer.Headers.Add("username", auth.UserName);
			staff.Headers.Add("Company", "212");
			staff.Headers.Add("username", "alex@sample.example");
			var customerHub = customer.CreateHubProxy("LannenixHub");
			var staffHub = staff.CreateHubProxy("LannenixHub");
			var received = new TaskCompletionSource<BIChat>();
			// The handler is set before Start; TrySetResult keeps the first message and ignores
			// any later ones.
			staffHub.On<BIChat>("broadcastMessage", m => received.TrySetResult(m));
			try
			{
				await customer.Start();
				await staff.Start();
				// Before Connect the customer's connection is not reported online; after both
				// connect, staff sees the customer's user id online.
				Assert.False(await customerHub.Invoke<bool>("CtxIsOnline", customer.ConnectionId));
				await customerHub.Invoke("Connect");
				await staffHub.Invoke("Connect");
				Assert.True(await staffHub.Invoke<bool>("IsOnline", auth.UserId));
				await customerHub.Invoke("SendGroup", new BIChat { MessageGuid = Guid.NewGuid(), AppointmentId = appt.AppointmentId, TargetUserId = appt.EmployeeId, Message = "Running late" });
				// WaitAsync throws a TimeoutException if nothing arrives within 10 seconds.
				var msg = await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
				Assert.Equal(("Running late", auth.UserId), (msg.Message, msg.SentById));
			}
			finally
			{
				// Both connections are stopped even when an assertion fails.
				customer.Stop();
				staff.Stop();
			}
		}
	}
}
