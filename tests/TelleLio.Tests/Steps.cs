using System;
using System.Diagnostics;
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

		/// Starts the launcher and waits until the splash screen has handed over.
		public static void Launch()
		{
			AndroidHost.StartLauncher();
			Until(() => AndroidHost.Current is not SplashScreen);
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
	}
}
