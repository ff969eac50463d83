using System;
using System.Linq;
using Android.Host;
using Firebase.Messaging;
using TelleLio.AndroidNS;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Xunit;

namespace TelleLio.Tests
{
	/// Posts, forms, chat, vehicle status and push notification jobs.
	[Collection("app")]
	public class PostsTests
	{
		readonly AppFixture mFixture;

		public PostsTests(AppFixture pFixture)
		{
			mFixture = pFixture;
		}

		static void OpenPosts(long pPage) => AndroidHost.Run(() => PostListContainerActivity.OpenActivity(AndroidHost.Current, pPage));

		static void Shows(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));

		static void Push(params string[] pKeyValues)
		{
			var b = new RemoteMessage.Builder("app");
			for (int i = 0; i < pKeyValues.Length; i += 2) { b.AddData(pKeyValues[i], pKeyValues[i + 1]); }
			AndroidHost.Run(() => FirebaseMessagingService.Deliver(Android.App.Application.Context, b.Build()));
		}

		/// Logs in as staff and opens row pRow of Home's menu (6 new post, 7 post history, 8 inbox).
		static void StaffMenu(int pRow)
		{
			Steps.LogIn("alex@sample.example");
			Steps.Until(() => !AndroidHost.Screen().Contains("[dialog "));
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", pRow);
		}

		[Fact]
		public void PostLists_AndABlogsPage()
		{
			Steps.LogIn();
			OpenPosts(PushLandingPages.Videos);
			Shows("Braiding tutorial");
			OpenPosts(PushLandingPages.Promos);
			Shows("PROMO CODE: SPRING10");
			OpenPosts(PushLandingPages.Blogs);
			Shows("textView2 \"01/16/2025\"");
			AndroidHost.Item("posts_list_view", 0);
			Shows("blog_content \"Wash with cool water");
			AndroidHost.Back();
			Shows("posts_list_view items=1");
		}

		[Fact]
		public void BuyingALockedPhoto_IsDeclinedAndStaysLocked()
		{
			Steps.LogIn();
			OpenPosts(PushLandingPages.Photos);
			Shows("tvPhotoDate \"01/18/2025\"");
			AndroidHost.Tap("blurView");
			Assert.Contains("Unlock this post for a one-time price of $5.00?", AndroidHost.Screen());
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Current is PurchaseMediaActivity);
			Shows("pricing_row_right \"$5.65\"");
			AndroidHost.Tap("btn_purchase");
			Assert.Contains("Purchase this post for $5.65?", AndroidHost.Screen());
			AndroidHost.Tap("button2");
			AndroidHost.WaitIdle();
			Assert.DoesNotContain((1001L, 805L), mFixture.Server.Store.PostPurchases);
		}

		[Fact]
		public void FormsList_OpensTheFormToFillIn()
		{
			Steps.LogIn();
			AndroidHost.Run(() => ((HomeActivity)AndroidHost.Current).SetCurrentPage(TelleLio.AndroidNS.Helpers.NavigationHelper.PAGE_FORMS, null));
			Shows("tvSectionTitle \"Incomplete Forms\"");
			Assert.Contains("tvFormTitle \"Health questionnaire\"", AndroidHost.Screen());
			AndroidHost.Tap("btnFormAction");
			Steps.Until(() => AndroidHost.Current is AuthWebviewActivity);
			var url = AndroidHost.Run(() => AndroidHost.Current.FindViewById<Android.Webkit.WebView>(Resource.Id.wvMain).Url);
			Assert.Contains(mFixture.Server.Store.CustomerForms.First(f => f.Ext.CustomerId == 1001).Ext.ViewerUrl, url);
		}

		/// Logs in, adds an upcoming appointment of the customer's and opens its details with the chat.
		BIAppointment OpenAppointmentChat()
		{
			Steps.LogIn();
			var st = mFixture.Server.Store;
			var a = new BIAppointment { AppointmentId = st.NextId(), AppointmentGuid = Guid.NewGuid(), CompanyId = 212, CustomerId = 1001, EmployeeId = 301, LocationId = 1, ServiceId = 101, ServiceName = "Haircut", IsServiceAppointment = true, AppointmentDate = DateTime.Today.AddDays(3), StartTime = TimeSpan.FromHours(10), EndTime = TimeSpan.FromHours(11), CreatedOn = DateTime.Now, StatusId = 2, Status = new BIAppointmentStatus { StatusId = 2, Status = "Booked" }, PurchasedAddOns = new(), Qty = 1 };
			lock (st.Sync) { st.Appointments.Add(a); }
			AndroidHost.Run(() => AppointmentDetailActivity.OpenActivity(AndroidHost.Current, a.AppointmentId, true));
			Shows("fragment_chat_tvRecipientName \"Alex Stone\"");
			return a;
		}

		// The detail screen currently holds a second, unwired copy of its layout (appointments' area), so the chat fragment's own views are used.
		static Android.Views.View ChatView() => ((AppointmentDetailActivity)AndroidHost.Current).mPage.ChildFragmentManager.FindFragmentByTag("ChatFragment").View;

		[Fact]
		public void Chat_SendsTextToTheAppointmentsHub()
		{
			var a = OpenAppointmentChat();
			AndroidHost.Run(() =>
			{
				ChatView().FindViewById<Android.Widget.EditText>(Resource.Id.fragment_chat_etMessage).Text = "Is 10 still fine?";
				ChatView().FindViewById(Resource.Id.fragment_chat_btnSend).PerformClick();
			});
			Steps.Until(() => mFixture.Server.Store.Chats.Any(c => c.AppointmentId == a.AppointmentId && c.Message == "Is 10 still fine?" && c.SentById == 1001));
			Shows("Is 10 still fine?");
		}

		[Fact]
		public void Chat_SendsAPhotoFromTheGalleryWithACaption()
		{
			var a = OpenAppointmentChat();
			var photo = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
			AndroidHost.Run(() => ChatView().FindViewById(Resource.Id.fragment_chat_btnAttachPhoto).PerformClick());
			Assert.Contains("Send a Photo", AndroidHost.Screen());
			AndroidHost.Tap("button2");
			AndroidHost.AnswerPick(photo);
			Steps.Until(() => AndroidHost.Current is SendPhotoActivity);
			AndroidHost.Type("etMessageComposer", "My new colour");
			AndroidHost.Tap("btnSend");
			Steps.Until(() => mFixture.Server.Store.Chats.Any(c => c.AppointmentId == a.AppointmentId && c.Message == "My new colour" && c.HasBinaryContent && c.BinaryContent.Length > 0));
		}

		[Fact]
		public void VehicleStatusPush_OpensTheStatusOfTheRepairOrder()
		{
			Steps.LogIn();
			int before = AndroidHost.Notifications.Count;
			Push("notificationType", "18", "subject", "Your vehicle", "body", "Status changed", "RONumber", "4711", "ExternalLocationId", "1");
			Assert.Equal(before + 1, AndroidHost.Notifications.Count);
			AndroidHost.OpenNotification(before);
			Steps.Until(() => AndroidHost.Current is VehicleStatusActivity);
			Steps.Until(() => SharedCore.Helpers.DataHelper.GetCachedListData<VehicleStatusReturn>("vehicle_status_data", BookItApp.Auth.UserId)?.Data?.Any(v => v.Name == "RO 4711") == true);
		}

		[Fact]
		public void Push_NotificationOpensThePostList_AndHeldOnesArePostedLater()
		{
			Steps.LogIn();
			int before = AndroidHost.Notifications.Count;
			Push("landingPage", "1", "subject", "New photos", "body", "See our new looks", "actionButton", "1");
			Assert.Equal(before + 1, AndroidHost.Notifications.Count);
			Assert.Equal("New photos: See our new looks", AndroidHost.Notifications[before].ToString());
			AndroidHost.OpenNotification(before);
			Shows("See our new looks");
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is PostListContainerActivity);
			Shows("tvPhotoTitle \"New salon look\"");

			BookItApp.ShouldHoldNotications = true;
			Push("subject", "Held", "body", "Sent while chatting");
			Assert.Equal(before + 1, AndroidHost.Notifications.Count);
			AndroidHost.Run(() => BookItApp.HandlePendingNotifications(AndroidHost.Current));
			Assert.Equal(before + 2, AndroidHost.Notifications.Count);
			Assert.False(BookItApp.ShouldHoldNotications);
		}

		[Fact]
		public void TokenRefresh_UpdatesTheDeviceOnTheServer_AndBootStartsMessaging()
		{
			Steps.LogIn();
			var token = "tok-" + Guid.NewGuid().ToString("N");
			AndroidHost.Run(() => Firebase.Iid.FirebaseInstanceId.RefreshToken(Android.App.Application.Context, token));
			Steps.Until(() => mFixture.Server.Store.AccountById(1001).DeviceId == token);
			int errors = AndroidHost.Errors.Count;
			AndroidHost.SendBroadcast(new Android.Content.Intent(Android.Content.Intent.ActionBootCompleted));
			Assert.Equal(errors, AndroidHost.Errors.Count);
		}

		[Fact]
		public void Staff_InboxShowsThePushesReceived()
		{
			StaffMenu(8);
			Shows("lsvInbox");
			var body = "Kept for later " + Guid.NewGuid().ToString("N");
			Push("subject", "Inbox check", "body", body);
			Shows(body);
		}

		[Fact]
		public void Staff_CreatesUpdatesAndDeletesAPost()
		{
			var st = mFixture.Server.Store;
			StaffMenu(6);
			AndroidHost.Item("tabHost", 5);
			Shows("tvHeaderTitle \"New Post\"");
			AndroidHost.Item("spnSections", 3);
			AndroidHost.Type("txtTitle", "Summer care");
			AndroidHost.Type("txtContent", "Keep it cool");
			AndroidHost.Tap("tvDialogPost");
			Steps.Until(() => st.Posts.Any(p => p.Title == "Summer care" && p.PostType == 3 && p.Body == "Keep it cool" && !p.IsDraft));
			long id = st.Posts.Single(p => p.Title == "Summer care").PostId;

			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 7);
			AndroidHost.Item("admin_post_history_tabhost", 2);
			Shows("tvHistoryTitle \"Summer care\"");
			AndroidHost.Item("lsvBlogHistory", 0);
			Shows("tvHeaderTitle");
			AndroidHost.Item("spnSections", 3);
			AndroidHost.Type("txtTitle", "Summer hair care");
			AndroidHost.Tap("tvDialogPost");
			Steps.Until(() => st.Posts.Single(p => p.PostId == id).Title == "Summer hair care");
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 7);
			AndroidHost.Item("admin_post_history_tabhost", 2);
			Shows("tvHistoryTitle \"Summer hair care\"");
			AndroidHost.LongItem("lsvBlogHistory", 0);
			AndroidHost.Item("list", 1);
			Shows("Successfully deleted Summer hair care.");
			AndroidHost.Tap("button1");
			Shows("lsvBlogHistory items=1");
			Assert.DoesNotContain(st.Posts, p => p.PostId == id);
		}
	}
}
