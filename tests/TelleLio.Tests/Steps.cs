using System;
using System.Diagnostics;
using System.Linq;
using Android.Host;
using TelleLio.AndroidNS;
using Xunit;

namespace TelleLio.Tests
{
	/// <summary>
	/// Steps shared by the tests: each drives the app's own screens as a user would.
	/// </summary>
	public static class Steps
	{
		/// Waits (the host idle between checks) until pCondition holds; fails with the screen after pSeconds.
		public static void Until(Func<bool> pCondition, int pSeconds = 20)
		{
			var watch = Stopwatch.StartNew();
			while (!AndroidHost.Run(pCondition))
			{
				if (watch.Elapsed.TotalSeconds > pSeconds)
				{
					string screen;
					try { screen = AndroidHost.Screen(); } catch (Exception e) { screen = AndroidHost.Current + ": " + e.Message; }
					Assert.Fail("Timed out; screen:\n" + screen + string.Join("\n", AndroidHost.Errors));
				}
				AndroidHost.WaitIdle();
			}
		}

		/// Starts the launcher and waits until the splash screen has handed over and Home shows no loading dialog.
		public static void Launch()
		{
			AndroidHost.StartLauncher();
			Until(() => AndroidHost.Current is not SplashScreen && !(AndroidHost.Current is HomeActivity && AndroidHost.Screen().Contains("[dialog ")));
		}

		/// From any state: logs out if logged in, reaches the login screen, logs in and waits for Home.
		public static void LogIn(string pUser = "jane@example.com", string pPassword = "Sample123")
		{
			LogOut();
			if (AndroidHost.Current is LandingActivity)
			{
				AndroidHost.Tap("login_btn_login");
			}
			Until(() => AndroidHost.Current is LoginActivity);
			AndroidHost.Type("et_username", pUser);
			AndroidHost.Type("et_password", pPassword);
			AndroidHost.Back();
			AndroidHost.Tap("login_btn_login");
			Until(() => AndroidHost.Current is HomeActivity);
		}

		/// From any state: starts the launcher and logs out of every account through Home's menu; ends on the login or landing screen.
		public static void LogOut()
		{
			Launch();
			while (AndroidHost.Current is HomeActivity home)
			{
				Until(() => !AndroidHost.Screen().Contains("[dialog "));
				AndroidHost.Tap("llQuickNav");
				AndroidHost.Tap("btnLogout");
				AndroidHost.Tap("button1");
				Until(() => AndroidHost.Current != home && AndroidHost.Current is not SplashScreen);
			}
		}

		/// Waits until the screen shows pText (with pNoDialog, and no dialog is open).
		public static void WaitFor(string pText, bool pNoDialog = false) => Until(() => AndroidHost.Screen() is var s && s.Contains(pText) && !(pNoDialog && s.Contains("[dialog ")));

		/// Logs in with company 212 chosen and takes the booking wizard from the Appointments tab through Hair, Haircut, Downtown
		/// and Alex; for an in-app consultation it accepts the offer and stops there, otherwise it adds the first add-on (Wash) if asked and picks the first free time.
		public static void BookingWizard(bool pInAppConsult = false, bool pAddOn = false)
		{
			NewBooking(0, 0);
			if (pInAppConsult)
			{
				WaitFor("message \"This Service offers an in-app consultation.");
				AndroidHost.Tap("button1");
			}
			WaitFor("Downtown");
			AndroidHost.Item("lvLocations", 0);
			WaitFor("tvEmployeeName \"Alex\"");
			AndroidHost.Item("lvThinList", 0);
			if (pInAppConsult)
			{
				return;
			}
			WaitFor("lvAddOns");
			if (pAddOn)
			{
				AndroidHost.Tap("btnAdd");
			}
			AndroidHost.Tap("btnDone");
			WaitFor("Alex Stone");
			AndroidHost.Item("lv_awdatetime_datetimelist", 0);
		}

		/// Logs in with company 212 chosen and opens the booking wizard from the Appointments tab on service pService of category pCategory.
		public static void NewBooking(int pCategory, int pService)
		{
			AndroidHost.Run(() => TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample Studio", 212, "CA", Android.App.Application.Context));
			LogIn();
			WaitFor("tlIcon", true);
			AndroidHost.Item("tlIcon", (int)HomeTabs.Appointments);
			AndroidHost.Tap("ivAddAppointment");
			WaitFor("Hair", true);
			AndroidHost.Item("listview", pCategory);
			Until(() => AndroidHost.Screen() is var s && s.Contains("lvCategories items=") && !s.Contains("lvCategories items=0"));
			AndroidHost.Item("lvCategories", pService);
		}

		/// From Home: the Appointments tab, the appointment's day on the calendar, then its row (found by its start time and service).
		public static void OpenAppointment(TelleLio.Models.Models.BIAppointment pAppt)
		{
			WaitFor("tlIcon", true);
			AndroidHost.Item("tlIcon", (int)HomeTabs.Appointments);
			WaitFor("gvCalendar");
			var day = pAppt.AppointmentDate;
			AndroidHost.Item("gvCalendar", (int)new System.DateTime(day.Year, day.Month, 1).DayOfWeek + day.Day - 1);
			var time = "tvStartTime \"" + System.DateTime.Today.Add(pAppt.StartTime).ToString("h:mm tt") + "\"";
			WaitFor(time);
			var rows = AndroidHost.Screen().Split('\n').SkipWhile(l => !l.Contains("lvMyAppts")).Skip(1).TakeWhile(l => l.StartsWith("                  ")).ToList();
			var items = new System.Collections.Generic.List<string>();
			rows.ForEach(l => { if (l.StartsWith("                   ")) items[^1] += l; else items.Add(l); });
			AndroidHost.Item("lvMyAppts", items.FindIndex(r => r.Contains(time) && r.Contains(pAppt.ServiceName)));
			Until(() => AndroidHost.Current is AppointmentDetailActivity && AndroidHost.Screen().Contains("tvWhatDetail"));
		}
	}
}
