using System;
using System.IO;
using System.Linq;
using Android.Host;
using BookItCore.AppLocalization;
using Server;
using TelleLio.AndroidNS;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>Classes, packages, in-app consultation, payment methods, PayPal and paid posts, as jane at company 212.</summary>
	[Collection("app")]
	public class PackagesPaymentsTests
	{
		readonly AppFixture fixture;
		Store St => fixture.Server.Store;

		public PackagesPaymentsTests(AppFixture pFixture)
		{
			fixture = pFixture;
			AndroidHost.Run(() => TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample", 212, "CA", Android.App.Application.Context));
			Steps.LogIn();
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
		}

		static void WaitFor(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));
		static void Dump(string pTag) => File.AppendAllText("/tmp/booking3/screens.txt", "==== " + pTag + "\n" + AndroidHost.Screen() + "\n" + string.Join("\n", AndroidHost.Errors) + "\n");

		/// The first upcoming yoga session (the one the Classes tab lists first), with what the server holds of it.
		ClassSession NextSession()
		{
			lock (St.Sync) { return St.Sessions.Where(s => s.ClassId == 501 && s.Start > DateTime.Now).OrderBy(s => s.Start).First(); }
		}

		static void OpenFirstClass()
		{
			AndroidHost.Item("tlIcon", (int)HomeTabs.Classes);
			WaitFor("tvClassName \"Evening Yoga\"");
			AndroidHost.Item("lvClasses", 1);
			Steps.Until(() => AndroidHost.Current is ClassDetailActivity);
		}

		[Fact]
		public void BookAClass()
		{
			var session = NextSession();
			var jane = fixture.Server.Store.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			try
			{
				OpenFirstClass();
				WaitFor(Labels.class_classAvailable);
				Assert.Contains("tvLocationName \"Uptown\"", AndroidHost.Screen());
				AndroidHost.Tap("btn_book");
				Steps.Until(() => AndroidHost.Current is WizardActivity);
				WaitFor("pricing_row_right \"$22.60\"");
				AndroidHost.Tap("btnBook");
				Steps.Until(() => AndroidHost.Current is ResultActivity);
				Assert.Contains("Your class is booked.", AndroidHost.Screen());
				lock (St.Sync)
				{
					Assert.Contains(jane, session.Booked);
					Assert.Contains(St.Appointments, a => a.ClassScheduleMasterId == session.Id && a.CustomerId == jane && a.StatusId == 2);
				}
				AndroidHost.Tap("btnClose");
			}
			finally
			{
				lock (St.Sync) { session.Booked.Remove(jane); St.Appointments.RemoveAll(a => a.ClassScheduleMasterId == session.Id); }
			}
		}

		[Fact]
		public void JoinAndLeaveTheWaitingListOfAFullClass()
		{
			var session = NextSession();
			lock (St.Sync) { session.Booked.AddRange(new long[] { 9001, 9002 }); }
			try
			{
				OpenFirstClass();
				WaitFor(Labels.class_classFull_joinWaitlist);
				Assert.DoesNotContain("btn_book", AndroidHost.Screen());
				AndroidHost.Tap("btn_join_waitlist");
				Steps.Until(() => AndroidHost.Current is ResultActivity);
				Assert.Contains(Labels.class_onWaitlistDesc, AndroidHost.Screen());
				lock (St.Sync) { Assert.Single(session.Waiting); }
				AndroidHost.Tap("btnClose");
				Steps.Until(() => AndroidHost.Current is HomeActivity);
				OpenFirstClass();
				WaitFor(Labels.class_onWaitlist);
				AndroidHost.Tap("btn_leave_waitlist");
				AndroidHost.Tap("button2");
				// The screen closes as it tells the user (its alert goes with it) and Classes shows again.
				Steps.Until(() => AndroidHost.Current is HomeActivity);
				lock (St.Sync) { Assert.Empty(session.Waiting); }
			}
			finally
			{
				lock (St.Sync) { session.Booked.RemoveAll(u => u > 9000); session.Waiting.Clear(); }
			}
		}

		[Fact]
		public void Explore()
		{
			AndroidHost.Item("tlIcon", (int)HomeTabs.Services);
			WaitFor("Packages");
			AndroidHost.Item("listview", 2);
			WaitFor("Haircut 5-pack");
			AndroidHost.Item("packages_list", 0);
			Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
			WaitFor("PayPal Checkout");
			AndroidHost.Tap("btnIncludedItems");
			System.Threading.Thread.Sleep(1000);
			Dump("contents");
			AndroidHost.Back();
			AndroidHost.Tap("btnPurchase");
			Dump("confirm");
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is SelectListActivity);
			Dump("selectloc");
			AndroidHost.Item("lvItems", 0);
			System.Threading.Thread.Sleep(1000);
			Dump("paypal");
		}
	}
}
