/*
 * Drives the app as jane at company 212 through class booking, the waiting list, package purchase,
 * saved cards, PayPal checkout, paid posts and package redemption, checking each result against
 * the in-process server Store. xUnit builds a new instance per test, so the constructor's settings
 * and login run before every test. Each test seeds or reads Store data under St.Sync, acts through
 * AndroidHost taps and screen waits, asserts on Store state, and undoes its changes in finally so
 * later tests see the seed again. The tests set St.ChargesPaid to true where they expect a paid
 * charge and to false where they expect a declined one, and reset it to false afterwards.
 */
using System;
using System.Linq;
using Android.Host;
using Newtonsoft.Json;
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
		/// <summary>
		/// Each use reads the fixture's current Store; every read or write of its lists below is
		/// wrapped in St.Sync because the server uses the same objects.
		/// </summary>
		Store St => fixture.Server.Store;

		public PackagesPaymentsTests(AppFixture pFixture)
		{
			fixture = pFixture;
			// Business 212 is saved before logging in so that the session and all later screens
			// target it.
			AndroidHost.Run(() => TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample", 212, "CA", Android.App.Application.Context));
			Steps.LogIn();
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
		}

		static void WaitFor(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));

		/// The first upcoming yoga session (the one the Classes tab lists first), with what the server holds of it.
		ClassSession NextSession()
		{
			// First throws when no future session of class 501 exists, which fails the test before
			// any tap.
			lock (St.Sync) { return St.Sessions.Where(s => s.ClassId == 501 && s.Start > DateTime.Now).OrderBy(s => s.Start).First(); }
		}

		static void OpenFirstClass()
		{
			// The tab enum value is cast to its index in the tlIcon strip.
			AndroidHost.Item("tlIcon", (int)HomeTabs.Classes);
			WaitFor("tvClassName \"Evening Yoga\"");
			AndroidHost.Item("lvClasses", 1);
			Steps.Until(() => AndroidHost.Current is ClassDetailActivity);
		}

		/// Books the first class; with PayPal it books and pays, the approval page showing in the class page's own fragment_content.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void BookAClass(bool pWithPayPal)
		{
			// The session object is taken before booking, so the later checks of its Booked list
			// see the server's own instance.
			var session = NextSession();
			// Only jane's user id is kept; it is the key for the booking, appointment and charge
			// checks.
			var jane = fixture.Server.Store.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			try
			{
				OpenFirstClass();
				WaitFor(Labels.class_classAvailable);
				Assert.Contains("tvLocationName \"Uptown\"", AndroidHost.Screen());
				AndroidHost.Tap("btn_book");
				Steps.Until(() => AndroidHost.Current is WizardActivity);
				// The displayed $22.60 matches the 22.6m amount checked in the charge below.
				WaitFor("pricing_row_right \"$22.60\"");
				if (pWithPayPal)
				{
					WaitFor("btnBookAndPay \"book and pay\"");
					AndroidHost.Tap("btnBookAndPay");
					AndroidHost.Tap("button2");
					// ChargesPaid is set just before the PayPal page, so the charge recorded by
					// its approval is marked paid.
					lock (St.Sync) { St.ChargesPaid = true; }
					PayPal();
				}
				else
				{
					AndroidHost.Tap("btnBook");
				}
				Steps.Until(() => AndroidHost.Current is ResultActivity);
				Assert.Contains("Your class is booked.", AndroidHost.Screen());
				lock (St.Sync)
				{
					Assert.Contains(jane, session.Booked);
					Assert.Contains(St.Appointments, a => a.ClassScheduleMasterId == session.Id && a.CustomerId == jane && a.StatusId == 2);
					// With PayPal there must be one paid PayPal charge (PaymentType 2) of 22.6;
					// without it there must be none.
					Assert.Equal(pWithPayPal, St.Charges.Any(c => c.UserId == jane && c.PaymentType == 2 && c.Amount == 22.6m && c.Paid));
				}
				AndroidHost.Tap("btnClose");
			}
			finally
			{
				// Cleanup runs whether the test passed or not, removing the booking, every
				// appointment of the session and jane's 22.6 charges.
				lock (St.Sync) { St.ChargesPaid = false; session.Booked.Remove(jane); St.Appointments.RemoveAll(a => a.ClassScheduleMasterId == session.Id); St.Charges.RemoveAll(c => c.UserId == jane && c.Amount == 22.6m); }
			}
		}

		[Fact]
		public void JoinAndLeaveTheWaitingListOfAFullClass()
		{
			var session = NextSession();
			// Two placeholder user ids are added to Booked so the session shows as full; the test
			// relies on two bookings filling it.
			lock (St.Sync) { session.Booked.AddRange(new long[] { 9001, 9002 }); }
			try
			{
				OpenFirstClass();
				WaitFor(Labels.class_classFull_joinWaitlist);
				Assert.DoesNotContain("btn_book", AndroidHost.Screen());
				AndroidHost.Tap("btn_join_waitlist");
				Steps.Until(() => AndroidHost.Current is ResultActivity);
				Assert.Contains(Labels.class_onWaitlistDesc, AndroidHost.Screen());
				// Joining leaves exactly one entry on the waiting list.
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
				// Removing ids above 9000 takes off only the placeholder users added above.
				lock (St.Sync) { session.Booked.RemoveAll(u => u > 9000); session.Waiting.Clear(); }
			}
		}

		/// The PayPal approval page the checkout shows: follows its "approve" (or "cancel") link as the user would.
		void PayPal(string pLink = "approve")
		{
			// The approval page is a WebView; the link is followed only once one is on screen.
			Steps.Until(() => AndroidHost.Screen().Contains("WebView"));
			AndroidHost.Link(pLink);
		}

		/// From the Services tab: Packages (after the categories), then the package listed there.
		static void OpenPackage()
		{
			AndroidHost.Item("tlIcon", (int)HomeTabs.Services);
			WaitFor(Labels.menu_packages);
			AndroidHost.Item("listview", 2);
			WaitFor("Haircut 5-pack");
			AndroidHost.Item("packages_list", 0);
			Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
			// The package page is taken as loaded once its "PayPal Checkout" option shows.
			WaitFor("PayPal Checkout");
		}

		[Fact]
		public void BuyAPackageWithPayPalDeclinedThenPaid()
		{
			var jane = St.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			OpenPackage();
			AndroidHost.Tap("btnIncludedItems");
			Steps.Until(() => AndroidHost.Current is PackageContentsActivity);
			WaitFor("textViewName \"Haircut 5-pack\"");
			AndroidHost.Back();
			try
			{
				// The first pass declines and the second pays, so two package charges are recorded
				// but only the paid pass creates a purchase, as the Single and Count checks after
				// the loop expect.
				foreach (var paid in new[] { false, true })
				{
					lock (St.Sync) { St.ChargesPaid = paid; }
					AndroidHost.Tap("btnPurchase");
					// The prompt must show the package price of $203.40 each time.
					WaitFor("Purchase this package for $203.40?");
					AndroidHost.Tap("button2");
					Steps.Until(() => AndroidHost.Current is SelectListActivity);
					AndroidHost.Item("listView", 1);
					PayPal();
					WaitFor(paid ? Messages.package_purchaseSuccess : "The payment was declined.");
					AndroidHost.Tap("button1");
				}
				lock (St.Sync) { Assert.Single(St.Purchases, p => p.UserId == jane && p.PackageId == 601 && p.LocationName == "Uptown"); }
				Assert.Equal(2, St.Charges.Count(c => c.Kind == "package" && c.UserId == jane && c.PaymentType == 2));
			}
			finally
			{
				// jane's purchases are removed by user id, which also covers any made in a failed
				// run.
				lock (St.Sync) { St.ChargesPaid = false; St.Purchases.RemoveAll(p => p.UserId == jane); }
			}
		}

		/// Gives jane two saved cards on the server (the first the default) and returns her id.
		long SaveCards()
		{
			var jane = St.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			lock (St.Sync)
			{
				// Assigning the key replaces whatever cards jane had, so each test starts from
				// exactly these two.
				St.Cards[jane] = new System.Collections.Generic.List<TelleLio.Models.Models.BIUserPayment>
				{
					new() { CardId = "card_a", Last4 = "4242", Brand = "Visa", ExpiryMonth = 12, ExpiryYear = 2030, IsDefault = true },
					new() { CardId = "card_b", Last4 = "1111", Brand = "Visa", ExpiryMonth = 11, ExpiryYear = 2031 }
				};
			}
			return jane;
		}

		/// Takes jane's cards off the server and lets the app download the (empty) list again.
		void ForgetCards(long pJane)
		{
			lock (St.Sync) { St.Cards.Remove(pJane); }
			// Wait blocks until the app has downloaded the emptied list, so the next test does not
			// start with the app still showing these cards.
			SharedCore.Helpers.DataHelper.DownloadCustomerPaymentMethods(BookItApp.Auth).Wait();
		}

		[Fact]
		public void ListAndDeleteSavedCards()
		{
			var jane = SaveCards();
			try
			{
				AndroidHost.Tap("llQuickNav");
				AndroidHost.Item("left_drawer", 1);
				Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
				// The list shows each card as four bullets and its last four digits.
				WaitFor("\u2022\u2022\u2022\u2022 1111");
				// Row 1 is the card ending 1111; deleting it must leave only card_a on the server.
				AndroidHost.Item("lvItems", 1);
				WaitFor("card_last4");
				AndroidHost.Tap("btn_save");
				AndroidHost.Tap("button2");
				WaitFor(Messages.pay_card_deleted);
				AndroidHost.Tap("button1");
				lock (St.Sync) { Assert.Equal(new[] { "card_a" }, St.Cards[jane].Select(c => c.CardId)); }
				Steps.Until(() => !AndroidHost.Screen().Contains("1111"));
				Assert.Contains("4242", AndroidHost.Screen());
			}
			finally
			{
				ForgetCards(jane);
			}
		}

		[Fact]
		public void ChooseACardAndBuyAPackageDeclined()
		{
			var jane = SaveCards();
			try
			{
				OpenPackage();
				// Back from the card list chooses nothing and keeps the page.
				int errors = AndroidHost.Errors.Count;
				AndroidHost.Item("listview", 3);
				Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
				AndroidHost.Back();
				Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
				Assert.Equal(errors, AndroidHost.Errors.Count);
				AndroidHost.Item("listview", 3);
				Steps.Until(() => AndroidHost.Current is PaymentMethodsActivity);
				WaitFor("1111");
				AndroidHost.Item("lvItems", 1);
				Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
				// The second pass reopens the package page to check the chosen card is preselected
				// there as well.
				foreach (var again in new[] { false, true })
				{
					// Opened again, the page preselects the card chosen (now the default), and buying charges that card.
					if (again)
					{
						AndroidHost.Back();
						// The wait holds until the package page has closed, before the package row
						// is tapped again.
						Steps.Until(() => AndroidHost.Current is not PackageDetailActivity);
						AndroidHost.Item("packages_list", 0);
					}
					// The count is taken before each purchase, so Skip(charges).Single() requires
					// exactly one new charge, and it must be a card charge (PaymentType 1), not
					// PayPal (2).
					var charges = St.Charges.Count;
					WaitFor("pricing_row_details \"Visa \u2022\u2022\u2022\u2022 1111\"");
					AndroidHost.Tap("btnPurchase");
					AndroidHost.Tap("button2");
					Steps.Until(() => AndroidHost.Current is SelectListActivity);
					AndroidHost.Item("listView", 1);
					// ChargesPaid is left false in this test, so each card purchase is declined.
					WaitFor("The payment was declined.");
					AndroidHost.Tap("button1");
					lock (St.Sync) { Assert.Equal(1, St.Charges.Skip(charges).Single().PaymentType); }
				}
				lock (St.Sync)
				{
					Assert.Contains(St.Charges, c => c.Kind == "package" && c.RefId == 601 && c.UserId == jane && c.PaymentType == 1 && !c.Paid);
					// A declined card charge must create no purchase of package 601.
					Assert.DoesNotContain(St.Purchases, p => p.PackageId == 601 && p.UserId == jane);
				}
			}
			finally
			{
				ForgetCards(jane);
			}
		}

		[Fact]
		public void PayForALockedPostWithPayPalDeclinedThenPaid()
		{
			try
			{
				// The post list is opened directly on its Photos landing page instead of through
				// the menus.
				AndroidHost.Run(() => PostListContainerActivity.OpenActivity(AndroidHost.Current, TelleLio.Models.Enums.PushLandingPages.Photos));
				WaitFor("blurView");
				// The blurred view marks the locked post; tapping it and confirming opens the
				// purchase screen.
				AndroidHost.Tap("blurView");
				AndroidHost.Tap("button1");
				Steps.Until(() => AndroidHost.Current is PurchaseMediaActivity);
				foreach (var paid in new[] { false, true })
				{
					lock (St.Sync) { St.ChargesPaid = paid; }
					WaitFor("pricing_row_right \"$5.65\"");
					AndroidHost.Tap("btn_purchase");
					AndroidHost.Tap("button2");
					PayPal();
					WaitFor(paid ? Messages.post_purchase_success : "The payment was declined.");
					AndroidHost.Tap("button1");
				}
				Steps.Until(() => AndroidHost.Current is PostListContainerActivity);
				// After the paid pass, the server holds exactly this pair for the bought post.
				lock (St.Sync) { Assert.Contains((1001L, 805L), St.PostPurchases); }
			}
			finally
			{
				lock (St.Sync) { St.ChargesPaid = false; St.PostPurchases.Remove((1001L, 805L)); }
			}
		}

		[Fact]
		public void RedeemAClassFromMyPackage()
		{
			var jane = St.Accounts.First(a => a.User.Email == "jane@example.com").User.UserId;
			var session = NextSession();
			// A JSON round trip gives a separate copy of package 602, so the edits below do not
			// change the catalog entry.
			var bought = JsonConvert.DeserializeObject<TelleLio.Models.Models.BIPackage>(JsonConvert.SerializeObject(St.Packages.First(p => p.PackageId == 602)));
			bought.PackagePurchaseId = St.NextId(); bought.UserId = jane; bought.IsPurchased = true; bought.PurchaseDate = DateTime.Now; bought.PurchaseExpirationDate = DateTime.Today.AddYears(1);
			// The copy becomes an active Uptown purchase with 8 of its first service available,
			// which the "0/8 Total" label checks.
			bought.LocationId = 2; bought.LocationName = "Uptown"; bought.PackagePurchaseStatus = "Active"; bought.Services[0].NumberAvailable = 8; bought.TotalServicesIncluded = 8;
			lock (St.Sync) { St.Purchases.Add(bought); }
			try
			{
				Steps.LogIn();
				Steps.Until(() => !AndroidHost.Screen().Contains("[dialog"));
				AndroidHost.Tap("llQuickNav");
				AndroidHost.Item("left_drawer", 4);
				WaitFor("mTotalUsedLabel \"0/8 Total\"");
				AndroidHost.Item("lvPackages", 0);
				Steps.Until(() => AndroidHost.Current is PackageDetailActivity);
				AndroidHost.Tap("btnBookClass");
				Steps.Until(() => AndroidHost.Current is ClassesContainerActivity);
				WaitFor("Evening Yoga");
				AndroidHost.Item("lvClasses", 1);
				Steps.Until(() => AndroidHost.Current is ClassDetailActivity);
				AndroidHost.Tap("btn_book");
				Steps.Until(() => AndroidHost.Current is WizardActivity);
				// The price shows $0.00 because the class is paid from the package.
				WaitFor("pricing_row_right \"$0.00\"");
				WaitFor("btnRedeemFromPackage \"Redeemed from Membership\"");
				AndroidHost.Tap("btnBook");
				Steps.Until(() => AndroidHost.Current is ResultActivity);
				lock (St.Sync)
				{
					// One redeemed class lowers the available count from 8 to 7 on the seeded
					// purchase object.
					Assert.Equal(7, bought.Services[0].NumberAvailable);
					Assert.Contains(St.Appointments, a => a.ClassScheduleMasterId == session.Id && a.PackagePurchaseId == bought.PackagePurchaseId && a.Total == 0);
				}
				AndroidHost.Tap("btnClose");
			}
			finally
			{
				// The seeded purchase, jane's booking and the session's appointments are all
				// removed, leaving package 602's catalog entry untouched.
				lock (St.Sync) { St.Purchases.Remove(bought); session.Booked.Remove(jane); St.Appointments.RemoveAll(a => a.ClassScheduleMasterId == session.Id); }
			}
		}
	}
}
