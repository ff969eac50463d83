using System.Linq;
using Android.Host;
using TelleLio.AndroidNS;
using TelleLio.Models.Models;
using Xunit;
using static TelleLio.Tests.Steps;

namespace TelleLio.Tests
{
	/// <summary>In-app consultation jobs: request one from the wizard, then view it; aftercare of a past appointment.</summary>
	[Collection("app")]
	public class ConsultTests
	{
		readonly AppFixture fixture;

		public ConsultTests(AppFixture pFixture)
		{
			fixture = pFixture;
		}

		[Fact]
		public void RequestAnInAppConsultationAndViewIt()
		{
			var svc = fixture.Server.Store.ServiceById(101);
			var old = svc.InAppConsultationOption;
			svc.InAppConsultationOption = new BIServiceConsultationOption { Option = "O", Message = "Describe your hair", NumberOfPhotos = 0 };
			try
			{
				Steps.BookingWizard(pInAppConsult: true);
				WaitFor("tvInstructions \"Describe your hair\"");
				// Back to the staff and on again: the page holds one chat.
				AndroidHost.Back();
				WaitFor("tvEmployeeName \"Alex\"");
				AndroidHost.Item("lvThinList", 0);
				WaitFor("tvInstructions \"Describe your hair\"");
				Assert.Single(AndroidHost.Screen().Split('\n'), l => l.Contains("fragment_chat_llRecipientBar"));
				// A refused request shows why and holds no notifications after it; sent again, it goes through.
				lock (fixture.Server.Store.Sync) { fixture.Server.Store.Services.Remove(svc); }
				AndroidHost.Tap("btnBook");
				WaitFor("Request Failed");
				lock (fixture.Server.Store.Sync) { fixture.Server.Store.Services.Insert(0, svc); }
				Assert.False(BookItApp.ShouldHoldNotications);
				AndroidHost.Tap("button1");
				AndroidHost.Tap("btnBook");
				WaitFor("Consultation Submitted");
				BIServiceConsultation c;
				lock (fixture.Server.Store.Sync) { c = fixture.Server.Store.Consultations.Last(); }
				Assert.Equal(("Haircut", 301L, 0L), (c.Service.ServiceName, c.SelectedEmployee.EmployeeId, c.Status));
				// The business has not answered yet: the consultation is pending and cannot be booked. The service now asks for two photos.
				lock (fixture.Server.Store.Sync) { c.Status = TelleLio.Models.Enums.ConsultationStatus.Pending; svc.InAppConsultationOption.NumberOfPhotos = 2; }
				AndroidHost.Tap("btnClose");
				Steps.Until(() => AndroidHost.Current is HomeActivity);
				WaitFor("tvApptService \"In-App Consultation: Haircut\"", true);
				var rows = AndroidHost.Screen().Split('\n').SkipWhile(l => !l.Contains("listView_Appointments")).Skip(1).Where(l => l.StartsWith("                LinearLayout") || l.Contains("In-App Consultation: Haircut")).ToList();
				AndroidHost.Item("listView_Appointments", rows.FindIndex(l => l.Contains("In-App")) - 1);
				Steps.Until(() => AndroidHost.Current is AppConsultContainerActivity && AndroidHost.Screen().Contains("tvLocation \"Location: Downtown"));
				Assert.Contains("tvService \"Haircut\"", AndroidHost.Screen());
				Assert.EndsWith("(disabled)", AndroidHost.Screen().Split('\n').First(l => l.Contains("btnBook")));
				// The two missing photos are uploaded, then a photo picked again is sent alone, and notifications are released.
				foreach (var (slots, count) in new[] { (new[] { 1, 2 }, 2), (new[] { 1 }, 3) })
				{
					foreach (var slot in slots)
					{
						AndroidHost.Tap("ImageView#" + slot);
						AndroidHost.Tap("button2");
						AndroidHost.AnswerPick(PostsTests.PngFile());
					}
					AndroidHost.Tap("btnBook");
					WaitFor("btnBook \"Book\"");
					lock (fixture.Server.Store.Sync) { Assert.Equal(count, c.Photos.Count); }
				}
				Assert.False(BookItApp.ShouldHoldNotications);
				AndroidHost.Tap("imgNavBack");
				Steps.Until(() => AndroidHost.Current is HomeActivity);
			}
			finally
			{
				svc.InAppConsultationOption = old;
				if (!fixture.Server.Store.Services.Contains(svc)) { fixture.Server.Store.Services.Insert(0, svc); }
				lock (fixture.Server.Store.Sync) { fixture.Server.Store.Consultations.RemoveAll(x => x.Service?.ServiceId == 101); }
			}
		}

		/// A booked haircut given an aftercare form on the server; its detail opens the aftercare page.
		[Fact]
		public void ReadTheAftercareOfAnAppointment()
		{
			Steps.BookingWizard();
			WaitFor("etContentArea");
			AndroidHost.Tap("btnSubmit");
			WaitFor("btnBook");
			AndroidHost.Tap("btnBook");
			Steps.Until(() => AndroidHost.Current is ResultActivity);
			BIAppointment a;
			lock (fixture.Server.Store.Sync) { a = fixture.Server.Store.Appointments.Last(); a.AfterCare = new() { new BIForm { FormName = "After your cut", FormContent = "Wait a day before washing." } }; }
			try
			{
				AndroidHost.Tap("btnClose");
				Steps.OpenAppointment(a);
				WaitFor("btnAftercare \"Aftercare\"");
				AndroidHost.Tap("btnAftercare");
				WaitFor("tvAftercareContent \"Wait a day before washing.\"");
				Assert.Contains("tvAftercareTitle \"After your cut\"", AndroidHost.Screen());
				AndroidHost.Tap("imgNavIcon");
				Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
				AndroidHost.Back();
			}
			finally
			{
				lock (fixture.Server.Store.Sync) { fixture.Server.Store.Appointments.Remove(a); }
			}
		}
	}
}
