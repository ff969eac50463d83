using System;
using System.Linq;
using Android.Host;
using TelleLio.AndroidNS;
using SharedCore.Enums;
using Xunit;
using Xunit.Abstractions;

namespace TelleLio.Tests
{
	[Collection("app")]
	public class BookingTests
	{
		readonly AppFixture fixture;
		readonly ITestOutputHelper mOut;

		public BookingTests(AppFixture pFixture, ITestOutputHelper pOut)
		{
			fixture = pFixture;
			mOut = pOut;
		}

		[Fact]
		public void Explore()
		{
			AndroidHost.Run(() => TelleLio.AndroidNS.Helpers.StaticPreferences.SaveBusinessSettings("Sample", 212, "CA", Android.App.Application.Context));
			Steps.LogIn();
			AndroidHost.Run(() => AWHelper.OpenWizard(AndroidHost.Current, new WizardBundle { State = AWStates.CreateServiceAppointment }));
			System.Threading.Thread.Sleep(2000);
			try { mOut.WriteLine("DBG " + BookItApp.Auth.CompanyId + " " + SharedCore.Helpers.DataHelper.GetServices(BookItApp.Auth).Result.Count + " " + SharedCore.DataServices.Implementation.APPServiceCategoryService.NewService().Result.GetAll().Result.Count); mOut.WriteLine("COUNT " + new TelleLio.AndroidNS.CategoryAdapter(AndroidHost.Current, 0, true, false, false).Count); } catch (Exception ex) { mOut.WriteLine("CA " + ex); }
			foreach (var line in System.IO.File.ReadAllLines("/tmp/booking-scratch/cmds.txt"))
			{
				var p = line.Split(' ', 3);
				try
				{
					switch (p[0])
					{
						case "tap": AndroidHost.Tap(p[1]); break;
						case "type": AndroidHost.Type(p[1], p[2]); break;
						case "item": AndroidHost.Item(p[1], int.Parse(p[2])); break;
						case "back": AndroidHost.Back(); break;
						case "dbg":
							var w = (WizardActivity)AndroidHost.Current;
							var pg = (TelleLio.AndroidNS.fragments.AWFragment)AndroidHost.Run(() => w.mCurrentPage);
							mOut.WriteLine("PAGE " + pg.GetType().Name);
							var h = (AWHelper)typeof(WizardActivity).GetField("mAWHelper", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(w);
							var t = System.Threading.Tasks.Task.Run(() => h.ProcessNext(pg));
							mOut.WriteLine("WAIT " + t.Wait(5000) + " " + t.Exception);
							break;
						case "wait": Steps.Until(() => AndroidHost.Screen().Contains(line.Substring(5)), 15); break;
						case "sleep": System.Threading.Thread.Sleep(int.Parse(p[1])); break;
					}
				}
				catch (Exception ex) { mOut.WriteLine("! " + ex.Message); }
				System.Threading.Thread.Sleep(300);
				mOut.WriteLine("> " + line + "\n" + AndroidHost.Screen());
			}
			foreach (var e in AndroidHost.Errors) mOut.WriteLine("ERR " + e);
		}
	}
}
