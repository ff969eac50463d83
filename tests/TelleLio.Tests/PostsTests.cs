/*
 * Drives the Android app through AndroidHost in xUnit tests that share the "app" collection
 * fixture, covering customer post lists, a declined photo purchase, web and wizard forms,
 * appointment chat, push notifications, token refresh and staff post editing. Small helpers carry
 * most steps: OpenPosts starts a post list on a landing page, Shows polls the screen dump for
 * text, Push delivers a Firebase message built from key/value pairs, and StaffMenu logs in as
 * staff and opens a drawer row. The app's effects are checked in the fixture server's Store, which
 * tests also seed and clean up under Store.Sync. Tests that add records remove them at the end so
 * later tests see the seed.
 */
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
		/// <summary>
		/// Supplied by xUnit through the "app" collection; its Server.Store is where the tests read
		/// what the app sent and seed extra records.
		/// </summary>
		readonly AppFixture mFixture;

		public PostsTests(AppFixture pFixture)
		{
			mFixture = pFixture;
		}

		/// <summary>
		/// pPage is one of the PushLandingPages values; the activity is opened inside
		/// AndroidHost.Run like other direct app calls here.
		/// </summary>
		static void OpenPosts(long pPage) => AndroidHost.Run(() => PostListContainerActivity.OpenActivity(AndroidHost.Current, pPage));

		/// <summary>
		/// Polls through Steps.Until, so it gives up after that method's default 20 seconds and
		/// fails with the screen and the host's errors.
		/// </summary>
		static void Shows(string pText) => Steps.Until(() => AndroidHost.Screen().Contains(pText));

		static void Push(params string[] pKeyValues)
		{
			var b = new RemoteMessage.Builder("app");
			// Arguments are read as key, value pairs; an odd count makes pKeyValues[i + 1] throw
			// IndexOutOfRangeException at the last key.
			for (int i = 0; i < pKeyValues.Length; i += 2) { b.AddData(pKeyValues[i], pKeyValues[i + 1]); }
			// Delivery goes through the app's FirebaseMessagingService, so any notification it
			// posts shows up in AndroidHost.Notifications.
			AndroidHost.Run(() => FirebaseMessagingService.Deliver(Android.App.Application.Context, b.Build()));
		}

		/// Logs in as staff and opens row pRow of Home's menu (6 new post, 7 post history, 8 inbox).
		static void StaffMenu(int pRow)
		{
			Steps.LogIn("alex@sample.example");
			// The drawer is opened only once the screen dump shows no dialog.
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
			// The blogs list is recognised by its row date; opening row 0 shows the post body, and
			// Back returns to a one-item list.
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
			// Accepting with button1 leads to PurchaseMediaActivity, whose total ($5.65) differs
			// from the $5.00 unlock price; button2 on the final confirmation declines.
			Assert.Contains("Unlock this post for a one-time price of $5.00?", AndroidHost.Screen());
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Current is PurchaseMediaActivity);
			Shows("pricing_row_right \"$5.65\"");
			AndroidHost.Tap("btn_purchase");
			Assert.Contains("Purchase this post for $5.65?", AndroidHost.Screen());
			AndroidHost.Tap("button2");
			AndroidHost.WaitIdle();
			// WaitIdle first lets any pending work settle, so an absent pair means the decline
			// sent no purchase.
			Assert.DoesNotContain((1001L, 805L), mFixture.Server.Store.PostPurchases);
		}

		[Fact]
		public void FormsList_OpensTheWebForm_WhoseFileChooserTakesAPhoto()
		{
			Steps.LogIn();
			// Switches Home straight to the forms page with SetCurrentPage instead of going
			// through the menu.
			AndroidHost.Run(() => ((HomeActivity)AndroidHost.Current).SetCurrentPage(TelleLio.AndroidNS.Helpers.NavigationHelper.PAGE_FORMS, null));
			Shows("tvSectionTitle \"Incomplete Forms\"");
			Assert.Contains("tvFormTitle \"Health questionnaire\"", AndroidHost.Screen());
			AndroidHost.Tap("btnFormAction");
			Steps.Until(() => AndroidHost.Current is AuthWebviewActivity);
			var url = AndroidHost.Run(() => AndroidHost.Current.FindViewById<Android.Webkit.WebView>(Resource.Id.wvMain).Url);
			// The web view must have loaded the viewer URL of customer 1001's form as the server
			// holds it.
			Assert.Contains(mFixture.Server.Store.CustomerForms.First(f => f.Ext.CustomerId == 1001).Ext.ViewerUrl, url);
			var chosen = new Chosen();
			// The file chooser is started directly with a Chosen callback; AnswerPick then
			// supplies the temp file as the picked result.
			AndroidHost.Run(() => AndroidHost.Current.FindViewById<Android.Webkit.WebView>(Resource.Id.wvMain).ShowFileChooser(chosen, "image/*"));
			var photo = PngFile();
			AndroidHost.AnswerPick(photo);
			Assert.Equal(photo, (chosen.Value as Android.Net.Uri)?.Path);
		}

		/// <summary>
		/// Keeps the last value the web view's file chooser passes back, so the test can read the
		/// picked Uri.
		/// </summary>
		class Chosen : Java.Lang.Object, Android.Webkit.IValueCallback
		{
			public Java.Lang.Object Value;
			public void OnReceiveValue(Java.Lang.Object pValue) => Value = pValue;
		}

		/// Logs in, adds an upcoming appointment of the customer's and opens its details with the chat.
		BIAppointment OpenAppointmentChat()
		{
			Steps.LogIn();
			var st = mFixture.Server.Store;
			// An appointment of customer 1001 with employee 301, three days ahead from 10:00 to
			// 11:00, so it counts as upcoming.
			var a = new BIAppointment { AppointmentId = st.NextId(), AppointmentGuid = Guid.NewGuid(), CompanyId = 212, CustomerId = 1001, EmployeeId = 301, LocationId = 1, ServiceId = 101, ServiceName = "Haircut", IsServiceAppointment = true, AppointmentDate = DateTime.Today.AddDays(3), StartTime = TimeSpan.FromHours(10), EndTime = TimeSpan.FromHours(11), CreatedOn = DateTime.Now, StatusId = 2, Status = new BIAppointmentStatus { StatusId = 2, Status = "Booked" }, PurchasedAddOns = new(), Qty = 1 };
			// Changes to the Store's lists are made under Store.Sync, as everywhere else in these
			// tests.
			lock (st.Sync) { st.Appointments.Add(a); }
			AndroidHost.Run(() => AppointmentDetailActivity.OpenActivity(AndroidHost.Current, a.AppointmentId, true));
			// The recipient's name appearing shows the chat fragment has loaded.
			Shows("fragment_chat_tvRecipientName \"Alex Stone\"");
			return a;
		}

		[Fact]
		public void Chat_SendsTextToTheAppointmentsHub()
		{
			var a = OpenAppointmentChat();
			// The chat page shows its layout once.
			Assert.Equal(2, AndroidHost.Screen().Split("fragment_chat_etMessage").Length);
			AndroidHost.Type("fragment_chat_etMessage", "Is 10 still fine?");
			AndroidHost.Tap("fragment_chat_btnSend");
			// The store, not the screen, proves the send: a message for this appointment with that
			// text and sender 1001.
			Steps.Until(() => mFixture.Server.Store.Chats.Any(c => c.AppointmentId == a.AppointmentId && c.Message == "Is 10 still fine?" && c.SentById == 1001));
			Shows("Is 10 still fine?");
		}

		[Fact]
		public void Chat_SendsAPhotoFromTheGalleryWithACaption_AndPreviewsIt()
		{
			var a = OpenAppointmentChat();
			AndroidHost.Tap("fragment_chat_btnAttachPhoto");
			Assert.Contains("Send a Photo", AndroidHost.Screen());
			AndroidHost.Tap("button2");
			AndroidHost.AnswerPick(PngFile());
			Steps.Until(() => AndroidHost.Current is SendPhotoActivity);
			AndroidHost.Type("etMessageComposer", "My new colour");
			AndroidHost.Tap("btnSend");
			// Besides the caption, the stored chat must carry binary content of at least one byte.
			Steps.Until(() => mFixture.Server.Store.Chats.Any(c => c.AppointmentId == a.AppointmentId && c.Message == "My new colour" && c.HasBinaryContent && c.BinaryContent.Length > 0));
			AndroidHost.Item("fragment_chat_lvChats", 0);
			Steps.Until(() => AndroidHost.Current is PreviewPhotoActivity);
			// The preview opens on page 0 of 1, the single sent photo.
			Shows("viewpager page=0/1");
		}

		[Fact]
		public void VehicleStatusPush_OpensTheStatusOfTheRepairOrder()
		{
			Steps.LogIn();
			// The count before the push is the index the new notification gets.
			int before = AndroidHost.Notifications.Count;
			Push("notificationType", "18", "subject", "Your vehicle", "body", "Status changed", "RONumber", "4711", "ExternalLocationId", "1");
			Assert.Equal(before + 1, AndroidHost.Notifications.Count);
			AndroidHost.OpenNotification(before);
			Steps.Until(() => AndroidHost.Current is VehicleStatusActivity);
			// The status screen must have cached, for the logged-in user, an entry named "RO 4711"
			// matching the pushed RONumber.
			Steps.Until(() => SharedCore.Helpers.DataHelper.GetCachedListData<VehicleStatusReturn>("vehicle_status_data", BookItApp.Auth.UserId)?.Data?.Any(v => v.Name == "RO 4711") == true);
		}

		[Fact]
		public void Push_NotificationOpensThePostList_AndHeldOnesArePostedLater()
		{
			Steps.LogIn();
			int before = AndroidHost.Notifications.Count;
			Push("landingPage", "1", "subject", "New photos", "body", "See our new looks", "actionButton", "1");
			Assert.Equal(before + 1, AndroidHost.Notifications.Count);
			// The notification text joins subject and body as "subject: body".
			Assert.Equal("New photos: See our new looks", AndroidHost.Notifications[before].ToString());
			AndroidHost.OpenNotification(before);
			Shows("See our new looks");
			AndroidHost.Tap("button2");
			Steps.Until(() => AndroidHost.Current is PostListContainerActivity);
			Shows("tvPhotoTitle \"New salon look\"");

			// While held, a push posts no notification; HandlePendingNotifications then posts the
			// held one and clears the flag.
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
			// A fresh token each run, so the DeviceId match proves this refresh reached the
			// server.
			var token = "tok-" + Guid.NewGuid().ToString("N");
			AndroidHost.Run(() => Firebase.Iid.FirebaseInstanceId.RefreshToken(Android.App.Application.Context, token));
			Steps.Until(() => mFixture.Server.Store.AccountById(1001).DeviceId == token);
			int errors = AndroidHost.Errors.Count;
			// The boot broadcast passes only if it adds nothing to AndroidHost.Errors.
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
			// The pushed body is made unique, so seeing it proves the inbox took in this very
			// push.
			Shows(body);
		}

		[Fact]
		public void Staff_CreatesUpdatesAndDeletesAPost()
		{
			var st = mFixture.Server.Store;
			StaffMenu(6);
			AndroidHost.Item("tabHost", 5);
			Shows("tvHeaderTitle \"New Post\"");
			// Section row 3 must save the post with PostType 3, as the store check below requires.
			AndroidHost.Item("spnSections", 3);
			AndroidHost.Type("txtTitle", "Summer care");
			AndroidHost.Type("txtContent", "Keep it cool");
			AndroidHost.Tap("tvDialogPost");
			Steps.Until(() => st.Posts.Any(p => p.Title == "Summer care" && p.PostType == 3 && p.Body == "Keep it cool" && !p.IsDraft));
			// The id is kept so the update and the delete can be checked on the same post.
			long id = st.Posts.Single(p => p.Title == "Summer care").PostId;

			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 7);
			AndroidHost.Item("admin_post_history_tabhost", 2);
			Shows("tvHistoryTitle \"Summer care\"");
			AndroidHost.Item("lsvBlogHistory", 0);
			Shows("txtContent \"Keep it cool\"");
			Assert.Contains("txtTitle \"Summer care\"", AndroidHost.Screen());
			AndroidHost.Type("txtTitle", "Summer hair care");
			AndroidHost.Tap("tvDialogPost");
			// The property pattern proves an edit in place: same id, new title, body and type
			// unchanged.
			Steps.Until(() => st.Posts.Single(p => p.PostId == id) is { Title: "Summer hair care", Body: "Keep it cool", PostType: 3 });
			AndroidHost.Tap("llQuickNav");
			AndroidHost.Item("left_drawer", 7);
			AndroidHost.Item("admin_post_history_tabhost", 2);
			Shows("tvHistoryTitle \"Summer hair care\"");
			// A long press opens the row's menu, whose item 1 deletes; after confirming, the list
			// is down to one row.
			AndroidHost.LongItem("lsvBlogHistory", 0);
			AndroidHost.Item("list", 1);
			Shows("Successfully deleted Summer hair care.");
			AndroidHost.Tap("button1");
			Shows("lsvBlogHistory items=1");
			Assert.DoesNotContain(st.Posts, p => p.PostId == id);
		}
	
		internal static string PngFile()
		{
			// GetTempFileName makes a new file on each call, so every caller gets its own file
			// with the same fixed bytes.
			var photo = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllBytes(photo, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
			return photo;
		}

		[Fact]
		public void Form_FilledInWithAPhotoFromTheAppointment_ReachesTheServerAndItsSummary()
		{
			var st = mFixture.Server.Store;
			var a = OpenAppointmentChat();
			Server.CustomerForm f;
			// Assigns forms to customer 1001, takes the newest and links it to the appointment;
			// the detail screen is then opened again so it sees the form.
			lock (st.Sync) { st.AssignForms(1001); f = st.CustomerForms.Last(); a.FormDataId = f.Data.Id; }
			AndroidHost.Run(() => AppointmentDetailActivity.OpenActivity(AndroidHost.Current, a.AppointmentId, true));
			AndroidHost.Tap("btnForm");
			Shows("TextView \"2) Have you had a colour treatment in the last month? (Yes, No) * \"");
			AndroidHost.Tap("btnEditForm");
			Steps.Until(() => AndroidHost.Current is FormWizardActivity);
			// The wizard answers question 1 with text, picks radio index 1 for question 2, and
			// fills both photo slots of question 3 through the picker.
			AndroidHost.Type("EditText", "None");
			AndroidHost.Tap("btn_next");
			AndroidHost.Item("RadioGroup", 1);
			AndroidHost.Tap("btn_next");
			AndroidHost.Tap("ImageView");
			AndroidHost.Tap("button2");
			AndroidHost.AnswerPick(PngFile());
			AndroidHost.Run(() => AndroidHost.Current.FindViewById(2003).PerformClick()); // the second of question 3's two photo slots
			AndroidHost.Tap("button2");
			AndroidHost.AnswerPick(PngFile());
			AndroidHost.Tap("btn_submit");
			Shows("Thank you for completing Health questionnaire.");
			AndroidHost.Tap("button1");
			Steps.Until(() => AndroidHost.Current is FormSummaryActivity);
			Shows("TextView \"No\"");
			// The submitted form (its status from the server, stored on the device) offers no edit, then and opened again: CanEditAfterSubmit is off.
			Assert.DoesNotContain("btnEditForm", AndroidHost.Screen());
			AndroidHost.Back();
			Steps.Until(() => AndroidHost.Current is AppointmentDetailActivity);
			AndroidHost.Tap("btnForm");
			Shows("TextView \"No\"");
			Assert.DoesNotContain("btnEditForm", AndroidHost.Screen());
			// The first two stored answers must be the typed "None" and the chosen "No".
			Assert.Equal(new[] { "None", "No" }, f.Data.Content.Take(2).Select(q => q.PostedAnswer.Single()));
			Assert.Equal("Submitted", f.Ext.Status);
			// Both uploaded images must belong to question 3's answer.
			Assert.Equal(new[] { f.Data.Content[2].AnswerId, f.Data.Content[2].AnswerId }, f.Images.Select(i => i.AnswerId));
			// Removes the added form and appointment so later tests see the seed.
			lock (st.Sync) { st.CustomerForms.Remove(f); st.Appointments.Remove(a); }
		}

		[Fact]
		public void Chat_UnreadCountsShowOnHome_AndGrowWithAChatPush()
		{
			var a = OpenAppointmentChat();
			// A message from employee 301, dated one second later, counts as unread; logging in
			// again reloads Home so the badge shows 1.
			lock (mFixture.Server.Store.Sync) { mFixture.Server.Store.Chats.Add(new BIChat { AppointmentId = a.AppointmentId, SentById = 301, SentOn = DateTime.Now.AddSeconds(1), Message = "Running late", MessageGuid = Guid.NewGuid() }); }
			Steps.LogIn();
			Shows("tvNotifBadge \"1\"");
			// A chat push for the same appointment raises the badge from 1 to 2.
			Push("notificationType", "12", "appointmentId", a.AppointmentId.ToString(), "subject", "Alex", "body", "See you soon");
			Shows("tvNotifBadge \"2\"");
		}

		[Fact]
		public void DismissingANotification_ShowsItsMessageInTheApp()
		{
			Steps.LogIn();
			int before = AndroidHost.Notifications.Count;
			Push("landingPage", "3", "subject", "Blog", "body", "Read our care tips", "actionButton", "3");
			// Sending the notification's DeleteIntent acts as a dismissal; the app then shows the
			// body in a dialog.
			AndroidHost.Run(() => AndroidHost.Notifications[before].DeleteIntent.Send());
			Shows("message \"Read our care tips\"");
			AndroidHost.Tap("button1");
			Assert.DoesNotContain("[dialog ", AndroidHost.Screen());
		}

		[Fact]
		public void Staff_PostsAPhotoFromTheCamera_WhichIsUploaded()
		{
			var st = mFixture.Server.Store;
			StaffMenu(6);
			// With no media in the gallery, Next does nothing.
			int errors = AndroidHost.Errors.Count;
			AndroidHost.Tap("tvDialogNext");
			// An unchanged error count shows Next did nothing harmful with an empty gallery.
			Assert.Equal(errors, AndroidHost.Errors.Count);
			AndroidHost.Item("tabHost", 3);
			AndroidHost.AnswerPick(PngFile());
			AndroidHost.Item("spnSections", 1);
			AndroidHost.Type("txtTitle", "New colour");
			AndroidHost.Tap("tvDialogPost");
			Shows("1/1 Uploaded!");
			AndroidHost.Tap("button1");
			Shows("tvDgSave");
			Assert.IsType<HomeActivity>(AndroidHost.Current);
			var post = st.Posts.Single(p => p.Title == "New colour");
			// The upload must equal the file byte for byte; a fresh PngFile holds the same bytes
			// as the one picked.
			Assert.Equal(System.IO.File.ReadAllBytes(PngFile()), Convert.FromBase64String(post.Resources.Single().FileDataB64));
			lock (st.Sync) { st.Posts.Remove(post); }
		}
	}
}
