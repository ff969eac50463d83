/*
 * Drives the home screen: OnCreate registers three local broadcast receivers, and OnViewCreated
 * builds the themed toolbar, loyalty status bar and account switcher. It also sets up an
 * appointments ListView whose header holds the promo pager and whose footer holds the photo, video
 * and blog pagers. Appointments come first from an on-disk cache and are then replaced by a
 * background download, which rewrites the cache and refreshes chat counts and vehicle status. Each
 * slider picks between a fresh download and its cached list, binds a new adapter, then fetches
 * per-post resources on a pool thread and writes them back into the adapter and the cache file.
 * Background work runs on the thread pool and reaches views through RunOnUiThread on the shared
 * mActivity field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Preferences;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.Fragment.App;
using AndroidX.LocalBroadcastManager.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Animations;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Google.Android.Material.Tabs;
using Plugin.Connectivity;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.WebServices;
using Xamarin.Auth;
using Debug = System.Diagnostics.Debug;

namespace TelleLio.AndroidNS.fragments
{
	/// <summary>
	/// Fragment hosted by HomeActivity for the main home tab; several handlers cast the host to
	/// HomeActivity or BaseActivity.
	/// </summary>
	public class HomeFragment : AndroidX.Fragment.App.Fragment
	{
		#region Members

		private LinearLayout llStatusBar;
		private ViewPager mVPPromos;
		private HomeGalleryAdapter mAdapterPromos;
		private TabLayout mTLPromos;
		private ViewPager mVPPhotos;
		private HomeGalleryAdapter mAdapterPhotos;
		private TabLayout mTLPhotos;
		private ViewPager mVPVideos;
		private HomeGalleryAdapter mAdapterVideos;
		private TabLayout mTLVideos;
		private ViewPager mVPBlogs;
		private HomeGalleryAdapter mAdapterBlogs;
		private TabLayout mTLBlogs;
		private View apptsHeaderView;
		private ListView lsvAppointments;
		private HomeAppointmentsAdapter mAdapterAppointments;
		private SwipeRefreshLayout srlRefreshHome;
		/// <summary>
		/// Per-company open appointment and unread chat counts from the last DownloadAllUnread;
		/// read by SetupAccounts so rebuilt account rows keep their badges, and null until the
		/// first successful download.
		/// </summary>
		private List<BIGenericCount> mBadgeCounts;
		private ThemeTextView tvCompanyBadge;
		private ImageView ivAccountArrow;
		private ThemeTextView tvCompanyName;
		private ListView lvAccounts;
		private LinearLayout llAccounts;
		private View vwAccountsOverlay;
		/// <summary>
		/// Tracks whether the account drop-down is open, so a tap on the company name toggles
		/// between OpenAccountList and CloseAccountList.
		/// </summary>
		private bool mIsAccountListUp;
		/// <summary>
		/// Guard in TryRedownloadingChats so a second call made while a chat list download is in
		/// flight does nothing.
		/// </summary>
		private bool mDownloadingChats;
		private AccountListAdapter mAccountListAdapter;
		private LinearLayout llPhotosBar;
		private LinearLayout llVideosBar;
		private LinearLayout llBlogBar;
		private RelativeLayout llPromosBar;
		private ImageView ivMenuCart;
		private LinearLayout llHomeMenu;
		private LinearLayout llVehicleStatus;
		/// <summary>
		/// Host activity captured in OnCreate; background callbacks use it for RunOnUiThread and as
		/// the context for adapters and dialogs.
		/// </summary>
		private Activity mActivity;
		private ChatReceiver mChatListener;
		private AppointmentNotificationReceiver mApptNotifListener;
		private ConsultNotificationReceiver mConsultNotifListener;
		/// <summary>
		/// Set after the first OnResume with an APPUser, so the incomplete-forms reminder can show
		/// at most once per fragment instance.
		/// </summary>
		private bool mInitLoadDone;
		/// <summary>
		/// Reused animation that moves llAccounts by changing its margin; OpenAccountList and
		/// CloseAccountList only change its target before starting it again.
		/// </summary>
		private ViewMarginAnimation mFloatingViewAnimation;

		#endregion

		public HomeFragment() { }

		#region Events

		#region Base Methods

		/// <summary>
		/// Stores the activity first because each receiver below and every later callback needs it.
		/// Each receiver is tied to one handler in this class: new chats to NewChatRecieved, booked
		/// appointments to ApointmentNotificationRecieved and in-app consultations to
		/// ConsultationNotificationReceived.
		/// </summary>
		public override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			
			mActivity = this.Activity;

			mChatListener = new ChatReceiver(NewChatRecieved, this, Activity);
			LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mChatListener, new IntentFilter(BroadcastKeys.NewChat));
			mApptNotifListener = new AppointmentNotificationReceiver(ApointmentNotificationRecieved, this, Activity);
			LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mApptNotifListener, new IntentFilter(BroadcastKeys.AppointmentBooked));
			mConsultNotifListener = new ConsultNotificationReceiver(ConsultationNotificationReceived, this, Activity);
			LocalBroadcastManager.GetInstance(mActivity).RegisterReceiver(mConsultNotifListener, new IntentFilter(BroadcastKeys.InAppConsultation));
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			base.OnCreateView(inflater, container, savedInstanceState);

			// attachToRoot is false because the fragment manager adds the returned view to the
			// container itself.
			return inflater.Inflate(Resource.Layout.fragment_home, container, false);
		}

		public override void OnViewCreated(View view, Bundle savedInstanceState)
		{
			base.OnViewCreated(view, savedInstanceState);

			// Applies the custom font to the whole tree before any views are created in code, so
			// the code-made button and icons below do not get it.
			ThemeHelper.SetCustomFont(view.FindViewById<ViewGroup>(Resource.Id.home_root), Activity);
			
			AppCompatActivity bt = (AppCompatActivity)mActivity;
			ThemeHelper.ThemeSetting theme = TelleLioApp.Theme;
			LinearLayout llRoot = view.FindViewById<LinearLayout>(Resource.Id.home_root);
			LinearLayout llCompanyBox = view.FindViewById<LinearLayout>(Resource.Id.ivAccountToggler);

			tvCompanyName = view.FindViewById<ThemeTextView>(Resource.Id.tvWelcome);
			tvCompanyName.Type = LabelType.TitleText;
			tvCompanyName.SetTextColor(theme.NavBarTextColor);
			
			ivAccountArrow = view.FindViewById<ImageView>(Resource.Id.ivAccountArrow);
			Drawable d = ivAccountArrow.Drawable;
			// Tints the arrow with the nav bar text colour so it matches the company name beside
			// it.
			d.SetColorFilter(new PorterDuffColorFilter(theme.NavBarTextColor, PorterDuff.Mode.SrcIn));
			ivAccountArrow.SetImageDrawable(d);

			tvCompanyBadge = view.FindViewById<ThemeTextView>(Resource.Id.tvCompanyBadge);
			vwAccountsOverlay = view.FindViewById<View>(Resource.Id.vwAccountOverlay);
			vwAccountsOverlay.Visibility = ViewStates.Gone;
			// SetupAccounts reads lvAccounts only inside a RunOnUiThread callback posted from a
			// pool thread. That callback cannot run until this method returns, so lvAccounts,
			// which is assigned a few lines below, is already set by then.
			SetupAccounts();

			// Oval in the primary colour behind the unread badge; the text size is converted from
			// 10dp to pixels because SetTextSize is given the Px unit.
			GradientDrawable g = new GradientDrawable();
			g.SetColor((int)TelleLioApp.Theme.PrimaryColor);
			g.SetShape(ShapeType.Oval);
			tvCompanyBadge.Background = g;
			tvCompanyBadge.SetTextColor(TelleLioApp.Theme.PrimaryTextColor);
			tvCompanyBadge.Type = LabelType.SubtitleText;
			tvCompanyBadge.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(10, mActivity));

			llAccounts = view.FindViewById<LinearLayout>(Resource.Id.llAccounts);
			lvAccounts = view.FindViewById<ListView>(Resource.Id.lsvAccounts);
			lvAccounts.ItemClick += SelectedAccount;
			
			mFloatingViewAnimation = new ViewMarginAnimation(llAccounts);

			// A footer button at the end of the account list opens the add-business screen; as a
			// footer it scrolls with the accounts.
			Button btAddCompany = new Button(mActivity);
			btAddCompany.SetBackgroundColor(Color.Transparent);
			btAddCompany.SetTextColor(Color.Black);
			btAddCompany.Typeface = TelleLioApp.Theme.SubtitleFont;
			btAddCompany.Text = $"+ {AppLocalization.Labels.usr_addBusiness}";
			btAddCompany.Click += AddAccount;
			lvAccounts.AddFooterView(btAddCompany);

			vwAccountsOverlay.Enabled = true;
			vwAccountsOverlay.Clickable = true;
			// The full-screen overlay is shown only while the list is open, and a tap on it closes
			// the list.
			vwAccountsOverlay.Click += (s, e) => CloseAccountList();

			tvCompanyName.Click += (s, e) => {
				if (mIsAccountListUp) {
					CloseAccountList();
				}
				else {
					OpenAccountList();
				}
			};

			// The company switcher and its badge start hidden; only multi-tenant builds show the
			// switcher with the current company name. The badge is shown later only when
			// DownloadAllUnread finds a positive count.
			llCompanyBox.Visibility = ViewStates.Gone;
			tvCompanyBadge.Visibility = ViewStates.Gone;
			if (SharedConfig.AppType == AppType.MultiTenant) {
				llCompanyBox.Visibility = ViewStates.Visible;
				tvCompanyName.Text = TelleLioApp.CurrentCompany.CompanyName;
			}

			// Status Bar
			View vStatusColor = view.FindViewById<View>(Resource.Id.home_status_color);
			TextView tvStatusType = view.FindViewById<TextView>(Resource.Id.home_status_type);
			TextView tvStatusText = view.FindViewById<TextView>(Resource.Id.home_status_text);
			TextView tvStatusPoints = view.FindViewById<TextView>(Resource.Id.home_status_points);

			llStatusBar = view.FindViewById<LinearLayout>(Resource.Id.llStatus);
			llStatusBar.Click += (s, e) => { LoyaltyActivity.OpenActivity(mActivity); };

			string welcomeMessage = string.Format(AppLocalization.Labels.menu_welcome_userName, TelleLioApp.CurrentUser.FirstName);
			tvStatusText.Text = welcomeMessage;
			tvStatusType.Text = TelleLioApp.CurrentUser.LoyaltyLevel;
			tvStatusType.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, mActivity));
			tvStatusPoints.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(12, mActivity));

			tvStatusPoints.Text = $"{TelleLioApp.CurrentUser.LoyaltyPoints.ToString()} {AppLocalization.Labels.common_points}";

			// A non-null LoyaltyColor must be a string Color.ParseColor accepts, such as
			// "#RRGGBB".
			if (TelleLioApp.CurrentUser.LoyaltyColor != null) {
				vStatusColor.SetBackgroundColor(Color.ParseColor(TelleLioApp.CurrentUser.LoyaltyColor));
			}

			// Toolbar
			ivMenuCart = mActivity.FindViewById<ImageView>(Resource.Id.ivCart);

			AndroidX.AppCompat.Widget.Toolbar toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.home_toolbar);
			// The fragment's own toolbar becomes the activity's support action bar; its title is
			// blanked so only the custom company header appears.
			bt.SetSupportActionBar(toolbar);
			toolbar.Title = "";
			ThemeHelper.SetViewColors(mActivity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);

			// Menu background
			if (theme.HasMenuBackgroundImage) {
				llRoot.SetBackgroundColor(Color.Transparent);

				int test = Resource.Drawable.mainmenu_blue_gradient;

				view.FindViewById<ImageView>(Resource.Id.ivLogoHeader).SetImageDrawable(ContextCompat.GetDrawable(mActivity, test));
			}
			else {
				llRoot.SetBackgroundColor(theme.MenuBackgroundColor);
				view.FindViewById<ImageView>(Resource.Id.ivLogoHeader).SetImageDrawable(null);
			}


			// Menu
			llHomeMenu = view.FindViewById<LinearLayout>(Resource.Id.llQuickNav);
			// This cast requires the host to be a HomeActivity; any other host throws here.
			llHomeMenu.Click += ((HomeActivity)Activity).LlQuickNavMore_Click;

			ImageView ivHomeMenu = new ImageView(mActivity);
			ivHomeMenu.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
			// Mutate gives this icon its own drawable state, so the colour filter does not tint
			// other users of the same resource.
			Drawable d2 = mActivity.GetDrawable(Resource.Drawable.main_mainmenu_box).Mutate();
			d2.SetColorFilter(new PorterDuffColorFilter(theme.NavBarTextColor, PorterDuff.Mode.SrcIn));
			ivHomeMenu.SetImageDrawable(d2);
			llHomeMenu.AddView(ivHomeMenu);

			// Pull to Refresh
			srlRefreshHome = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshHome);
			// Pull to refresh waits for the appointment download, then restarts the four sliders
			// with pInitialLoad false, so each pager is rebound only if its area needs an update.
			// The slider setups only queue work and return, so their content can arrive after the
			// spinner has been cleared.
			srlRefreshHome.Refresh += async (a, b) => {
				await DownloadAppointments();
				SetupPromos(view, false);
				SetupPhotos(view, false);
				SetupVideos(view, false);
				SetupBlogs(view, false);
				srlRefreshHome.Refreshing = false;
			};

			// Appointments List View
			LayoutInflater li = LayoutInflater.From(mActivity);

			// Square layout, screen width by screen width, shared by the photo, blog and video
			// pagers.
			LinearLayout.LayoutParams glp = new LinearLayout.LayoutParams(Resources.DisplayMetrics.WidthPixels, Resources.DisplayMetrics.WidthPixels);
			
			ViewGroup promoHeader = (ViewGroup)li.Inflate(Resource.Layout.custom_home_header_featured, null);
			llPromosBar = promoHeader.FindViewById<RelativeLayout>(Resource.Id.featured_bar);
			llVehicleStatus = promoHeader.FindViewById<LinearLayout>(Resource.Id.featured_status_wrapper);
			mVPPromos = promoHeader.FindViewById<ViewPager>(Resource.Id.pObj);
			// A horizontal swipe on the promo pager would otherwise also start a pull-to-refresh.
			// Refresh is disabled on any scroll or drag and turned back on when the pager returns
			// to idle.
			mVPPromos.ScrollChange += (s, e) => { srlRefreshHome.Enabled = false; };
			mVPPromos.PageScrollStateChanged += (s, e) => {
				if (e.State == ViewPager.ScrollStateIdle) { srlRefreshHome.Enabled = true; }
				if (e.State == ViewPager.ScrollStateDragging) { srlRefreshHome.Enabled = false; }
			};
			mTLPromos = promoHeader.FindViewById<TabLayout>(Resource.Id.pTab);
			// With autoRefresh set to true, the dot indicator rebuilds its tabs whenever the
			// pager's adapter changes, which the slider setups do later.
			mTLPromos.SetupWithViewPager(mVPPromos, true);
			ThemeHelper.SetDotControlDrawable(mTLPromos, mActivity);

			ViewGroup promoFooter = (ViewGroup)li.Inflate(Resource.Layout.custom_home_footer, null);
			llPhotosBar = promoFooter.FindViewById<LinearLayout>(Resource.Id.photos_bar);
			llVideosBar = promoFooter.FindViewById<LinearLayout>(Resource.Id.videos_bar);
			llBlogBar = promoFooter.FindViewById<LinearLayout>(Resource.Id.blog_bar);

			mVPPhotos = promoFooter.FindViewById<ViewPager>(Resource.Id.pPhotos);
			mVPPhotos.LayoutParameters = glp;
			mTLPhotos = promoFooter.FindViewById<TabLayout>(Resource.Id.pPhotosIndicator);
			ThemeHelper.SetDotControlDrawable(mTLPhotos, mActivity);
			mTLPhotos.SetupWithViewPager(mVPPhotos, true);

			mVPBlogs = promoFooter.FindViewById<ViewPager>(Resource.Id.pBlogs);
			mVPBlogs.LayoutParameters = glp;
			mTLBlogs = promoFooter.FindViewById<TabLayout>(Resource.Id.pBlogsIndicator);
			ThemeHelper.SetDotControlDrawable(mTLBlogs, mActivity);
			mTLBlogs.SetupWithViewPager(mVPBlogs, true);

			mVPVideos = promoFooter.FindViewById<ViewPager>(Resource.Id.pVideos);
			mVPVideos.LayoutParameters = glp;
			mTLVideos = promoFooter.FindViewById<TabLayout>(Resource.Id.pVideosIndicator);
			ThemeHelper.SetDotControlDrawable(mTLVideos, mActivity);
			mTLVideos.SetupWithViewPager(mVPVideos, true);

			lsvAppointments = view.FindViewById<ListView>(Resource.Id.listView_Appointments);
			lsvAppointments.ItemClick += ClickScheduleItem;
			// The promo header and media footer become list rows, so the sliders scroll together
			// with the appointments.
			lsvAppointments.AddHeaderView(promoHeader);
			lsvAppointments.AddFooterView(promoFooter);

			// Order: cached appointments are shown, RedrawView applies the company's show flags to
			// each bar, and then the slider loads start. Those loads can still hide a bar
			// afterwards when their list is empty.
			GetAppointments();
			RedrawView();

			SetupPromos(view, true);
			SetupPhotos(view, true);
			SetupVideos(view, true);
			SetupBlogs(view, true);
		}		

		/// <summary>
		/// Runs on every return to the screen, including right after the first OnViewCreated. Each
		/// time it reloads appointments, badge counts and the account list.
		/// </summary>
		public override void OnResume()
		{
			base.OnResume();

			GetAppointments();
			DownloadAllUnread();
			SetupAccounts();

			if (TelleLioApp.CurrentUser is APPUser) {
				Drawable d2 = mActivity.GetDrawable(Resource.Drawable.main_mainmenu_box).Mutate();
				d2.SetColorFilter(new PorterDuffColorFilter(TelleLioApp.Theme.NavBarTextColor, PorterDuff.Mode.SrcIn));

				if (mActivity is HomeActivity) {
					var nav = mActivity as HomeActivity;
					// The old icon is removed before a new one is added; without this each resume
					// would stack another icon in the quick-nav box.
					llHomeMenu.RemoveAllViews();
					ImageView ivHomeMenu = new ImageView(mActivity);
					ivHomeMenu.LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
					ivHomeMenu.SetImageDrawable(d2);
					llHomeMenu.AddView(ivHomeMenu);

					nav.mMainMenuAdapter.SetMyFormsBadge(TelleLioApp.CurrentUser.IncompleteFormsCount);
				}

				// Check if user has forms to fill out
				if (!mInitLoadDone && StaticPreferences.ShouldRemindIncompleteForms(mActivity)) {
					var escape = new Android.App.AlertDialog.Builder(mActivity).Create();
					escape.SetTitle(AppLocalization.Labels.form_alert_incomplete_title);
					escape.SetMessage(AppLocalization.Messages.form_alert_incomplete_prompt);
					escape.SetButton(AppLocalization.Labels.form_alert_goToForms, (c, ev) => {
						SetCurrentPage(18, null);
					});
					escape.SetButton2(AppLocalization.Labels.common_ignore, (c, ev) => {
						return;
					});
					escape.SetButton3(AppLocalization.Labels.common_dontremindme, (c, ev) => {
						StaticPreferences.SetDoNotRemindFormsOnHome(mActivity);
					});
					escape.Show();
				}

				mInitLoadDone = true;
			}
		}
		#endregion

		/// <summary>
		/// Only positive ids trigger a reload; zero or negative ids from the broadcast are ignored.
		/// </summary>
		public void ApointmentNotificationRecieved(long pAppointmentId)
		{
			if (pAppointmentId > 0) {
				GetAppointments();
			}
		}

		public void ConsultationNotificationReceived(long pConsultationId)
		{
			if (pConsultationId > 0) {
				GetAppointments();
			}
		}

		/// <summary>
		/// Does nothing until an appointments adapter exists. Each positive id updates the unread
		/// count of its matching row. The chat tab badge is then the sum over the adapter's rows,
		/// so items with 2, 0 and 1 unread give 3. Only rows in the adapter, those within the
		/// three-month window, are counted.
		/// </summary>
		public void NewChatRecieved(long pAppointmentId, long pConsultationId)
		{
			if (mAdapterAppointments == null) {
				return;
			}

			if (pAppointmentId > 0) {
				mAdapterAppointments.UpdateUnreadCountForItem(pAppointmentId, ScheduleItemType.Appointment);
			}

			if (pConsultationId > 0) {
				mAdapterAppointments.UpdateUnreadCountForItem(pConsultationId, ScheduleItemType.AppConsultation);
			}

			if (mActivity is HomeActivity) {
				((HomeActivity)mActivity).UpdateTabBadge(HomeTabs.Chat, mAdapterAppointments.appointments.Sum(x => x.UnreadChatCount));
			}
		}

		private void DownloadAllUnread()
		{
			// Runs only for multi-tenant builds and only once OnViewCreated has set the badge
			// view.
			if (SharedConfig.AppType == AppType.MultiTenant && tvCompanyBadge != null) {
				ThreadPool.QueueUserWorkItem(async state => {
					List<LocalAuth> accs = TelleLioApp.Auth.GetAllSavedAccounts().Select(x => new LocalAuth(x)).ToList();
					// One request fetches counts for all saved accounts, keyed by each account's
					// user id.
					BIGenericCountReturn ret = await WebHandler.Instance.GetGenericCounts(TelleLioApp.Auth, accs.Select(x => x.UserId).ToList());

					mActivity.RunOnUiThread(() => {
						if (ret != null && ret.Success) {
							mBadgeCounts = ret.GenericCounts;
							// The header badge counts only other companies. With the current
							// company at 3+1 and others at 2+0 and 0+4, the total is 6, so "6"
							// replaces the arrow; a total of 0 brings the arrow back.
							long total = mBadgeCounts.Where(x => x.CompanyId != TelleLioApp.Auth.CompanyId).Sum(x => x.OpenAppointmentCount + x.UnreadChatCount);

							if (total > 0) {
								tvCompanyBadge.Text = total.ToString();
								tvCompanyBadge.Visibility = ViewStates.Visible;
								ivAccountArrow.Visibility = ViewStates.Gone;
							}
							else {
								tvCompanyBadge.Visibility = ViewStates.Gone;
								ivAccountArrow.Visibility = ViewStates.Visible;
							}

							foreach (BIGenericCount item in mBadgeCounts) {
								// Each count is matched to its account row by company id; a
								// company with no row (index -1) is skipped.
								var uix = mAccountListAdapter.mItems.FindIndex(x => x.CompanyId == item.CompanyId);

								if (uix != -1) {
									mAccountListAdapter.UpdateUnread(uix, item.OpenAppointmentCount, item.UnreadChatCount);
								}
							}
							mAccountListAdapter.NotifyDataSetChanged();
						}
					});
				});
			}
		}

		private void SetCurrentPage(int position, Bundle bundle)
		{
			if (mActivity is HomeActivity) {
				var home = mActivity as HomeActivity;

				AndroidX.Fragment.App.FragmentTransaction trans = home.SupportFragmentManager.BeginTransaction();
				// NavigationHelper.ChangePage fills the transaction for the given page, and the
				// returned transaction is the one committed.
				trans = Helpers.NavigationHelper.ChangePage(position, bundle, trans, home);
				trans.Commit();
			}
		}

		private async Task TryRedownloadingChats()
		{
			// The flag is set before the await and cleared after it, so overlapping calls from
			// chat and appointment refreshes start one download at a time.
			if (!mDownloadingChats) {
				mDownloadingChats = true;
				List<APPChatInfo> chats = await DataHelper.GetChatList(TelleLioApp.Auth);

				mActivity.RunOnUiThread(() => {
					if (mActivity is HomeActivity) {
						var home = mActivity as HomeActivity;

						// This sets the chat tab badge to the server's total unread count over all
						// chats, replacing any count NewChatRecieved derived from appointment
						// rows.
						long unread = chats.Sum(x => x.UnreadCount);
						home.UpdateTabBadge(HomeTabs.Chat, unread);
					}
				});

				mDownloadingChats = false;
			}
		}

		private void ClickScheduleItem(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Uses e.Id rather than e.Position. With a header view, the position includes the
			// header row, while the id comes from the wrapped adapter's GetItemId.
			var item = mAdapterAppointments.GetItemFromPosition((int)e.Id);

			if (item.Type == ScheduleItemType.Appointment) {
				e.View.ShowSelectedView();
				AppointmentDetailActivity.OpenActivity(mActivity, item.AppointmentId);
			}
			else if (item.Type == ScheduleItemType.AppConsultation) {
				e.View.ShowSelectedView();
				Data.ShowConsultationDetails(mActivity, item.AppointmentId);
			}
			else if (item.Type == ScheduleItemType.Reminder) {
				e.View.ShowSelectedView();

				try {
					// The reminder opens the booking flow for its service, which must be fetched
					// first while a loading dialog is shown.
					ProgressDialog progressDialog = new ProgressDialog(mActivity);
					progressDialog = StaticHelper.GetLoadingDialog(mActivity);

					ThreadPool.QueueUserWorkItem(async state => {
						// The reminder's service is fetched with auth read from saved credentials
						// for the package, not with TelleLioApp.Auth.
						LocalAuth auth = new LocalAuth(global::Android.App.Application.Context.PackageName);

						BIServiceReturn ret = await WebHandler.Instance.GetService(auth, item.ServiceId);
						mActivity.RunOnUiThread(() => {
							progressDialog.Dismiss();

							// A null reply shows the connection-error alert. A reply that is
							// unsuccessful, or successful with zero services, shows ret.Message.
							// Otherwise the first service is passed to TryBookingService, whose
							// callback opens the wizard preset to create an appointment for it.
							if (ret != null) {
								if (ret.Success && ret.Services.Count > 0) {
									AWHelper.TryBookingService(ret.Services.First(), mActivity,
										() => {
											WizardBundle bundle = new WizardBundle();
											bundle.PreSelectedService = ret.Services.First();
											bundle.State = AWStates.CreateServiceAppointment;

											AWHelper.OpenWizard(mActivity, bundle);
										});
								}
								else {
									mActivity.Alert(AppLocalization.Labels.common_requestFailed, ret.Message);
								}
							}
							else {
								mActivity.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_pleaseTryAgainLater);
							}
						});
					});
				}
				catch (Exception) {
				}
			}
			else if (item.Type == ScheduleItemType.WaitingList) {
				// Waiting-list rows open the class view for that service, date (time part
				// dropped), start time, employee, location and class schedule.
				e.View.ShowSelectedView();
				Data.ViewClass(
					mActivity,
					item.ServiceId,
					item.AppointmentDate.Date,
					item.StartTime,
					item.EmployeeId,
					item.LocationId,
					item.ClassScheduleMasterId);
			}
		}

		#region home sliders
		/// <summary>
		/// Decides on the UI thread whether promos need a fresh download, then loads the list on a
		/// pool thread. The dot indicator stays hidden until the item count is known.
		/// </summary>
		private void SetupPromos(View view, bool pInitialLoad)
		{
			bool shouldDownload = DataHelper.ShouldUpdateArea(BIAppAreas.Promos, TelleLioApp.Auth);
			int screenPx = StaticHelper.GetScreenWidthPx();

			mTLPromos.Visibility = ViewStates.Gone;

			ThreadPool.QueueUserWorkItem(async state => {
				List<BIPromo> list = new List<BIPromo>();
				if (shouldDownload) {
					List<BIPromo> posts = await DataHelper.DownloadLatestPromos(TelleLioApp.Auth, screenPx);
					list = posts;
				}
				else {
					// Without an update due, the promo list comes from local storage instead of
					// the network.
					list = DataHelper.GetLatestPromos(TelleLioApp.Auth);
				}

				mActivity.RunOnUiThread(new Action(() => {
					// A new adapter is always built, but it is attached only on the first load or
					// after a fresh download; otherwise the pager keeps its current adapter.
					mAdapterPromos = new HomeGalleryAdapter(mActivity, list);

					if (pInitialLoad || shouldDownload) {
						mVPPromos.Adapter = mAdapterPromos;
						mAdapterPromos.NotifyDataSetChanged();
					}

					// More than one promo shows the dots, exactly one keeps them Invisible so the
					// space stays, and none hides the whole promo bar. A non-empty list never
					// re-shows a bar; only RedrawView does that.
					if (list.Count > 0) {
						if (list.Count > 1) {
							mTLPromos.Visibility = ViewStates.Visible;
						}
						else {
							mTLPromos.Visibility = ViewStates.Invisible;
						}

						ThreadPool.QueueUserWorkItem(async state1 => {
							foreach (var item in list.ToList()) {
								// A post is refetched after a fresh download, or when any of its
								// resources lacks FileData. A cached post with two resources, one
								// missing data, is refetched. A post with an empty Resources list
								// passes All and is skipped unless a download happened.
								if (shouldDownload || !item.Resources.All(x => x.FileData != null)) {
									var ret2 = await DataHelper.GetPostResources(TelleLioApp.Auth, item.PostId, screenPx);
									item.Resources = ret2;

									if (mActivity != null) {
										mActivity.RunOnUiThread(() => {
											if (ret2.Count > 0) {
												// ToList forces the deferred Select to run, so each
												// adapter item with this PostId actually gets the
												// new resources.
												mAdapterPromos.mItems
													.Where(x => x.PostId == item.PostId)
													.Select(x => { x.Resources = item.Resources; return x; })
													.ToList();
												mAdapterPromos.NotifyDataSetChanged();

												// The cached promo list is patched in place: the
												// entry with the same PostId is replaced and the
												// file is saved. A post missing from the cache is
												// not added.
												DataHelper.CachedListData<BIPromo> cache = DataHelper.GetCachedListData<BIPromo>("latest_promos.txt", TelleLioApp.Auth.UserId);

												if (cache != null) {
													List<BIPromo> test = cache.Data;

													if (test.Where(x => x.PostId == item.PostId).FirstOrDefault() != null) {
														int ix = test.FindIndex(x => x.PostId == item.PostId);
														test[ix] = item;
														DataHelper.SaveCachedListData(test, "latest_promos.txt", TelleLioApp.Auth.UserId);
													}
												}
											}
										});
									}
								}
							}

							if (mActivity != null) {
								mActivity.RunOnUiThread(() => {
									// One final refresh after every post has been checked, posted
									// behind the per-post updates.
									mAdapterPromos.NotifyDataSetChanged();
								});
							}
						});
					}
					else {
						llPromosBar.Visibility = ViewStates.Gone;
					}
				}));
			});

		}

		/// <summary>
		/// Same flow as SetupPromos, for the photo pager and its cache file. Here the only adapter
		/// refreshes after the initial bind come from the per-post callbacks.
		/// </summary>
		private void SetupPhotos(View view, bool pInitialLoad)
		{
			bool shouldDownload = DataHelper.ShouldUpdateArea(BIAppAreas.Photos, TelleLioApp.Auth);
			int screenPx = StaticHelper.GetScreenWidthPx();

			mTLPhotos.Visibility = ViewStates.Gone;

			ThreadPool.QueueUserWorkItem(async state => {
				List<BIPhoto> list = new List<BIPhoto>();
				if (shouldDownload) {
					List<BIPhoto> posts = await DataHelper.DownloadLatestPhotos(TelleLioApp.Auth, screenPx);
					list = posts;
				}
				else {
					list = DataHelper.GetLatestPhotos(TelleLioApp.Auth);
				}

				mActivity.RunOnUiThread(new Action(() => {
					mAdapterPhotos = new HomeGalleryAdapter(mActivity, list);

					if (pInitialLoad || shouldDownload) {
						mVPPhotos.Adapter = mAdapterPhotos;
						mAdapterPhotos.NotifyDataSetChanged();
					}

					// More than one photo shows the dots, one keeps them Invisible, and none hides
					// the photos bar.
					if (list.Count > 0) {
						if (list.Count > 1) {
							mTLPhotos.Visibility = ViewStates.Visible;
						}
						else {
							mTLPhotos.Visibility = ViewStates.Invisible;
						}

						ThreadPool.QueueUserWorkItem(async state1 => {
							foreach (var item in list.ToList()) {
								// Refetch rule: a fresh download or any resource without FileData;
								// an empty Resources list counts as complete.
								if (shouldDownload || !item.Resources.All(x => x.FileData != null)) {
									var ret2 = await DataHelper.GetPostResources(TelleLioApp.Auth, item.PostId, screenPx);
									item.Resources = ret2;

									if (mActivity != null) {
										mActivity.RunOnUiThread(() => {
											if (ret2.Count > 0) {
												// ToList makes the Select run so the matching
												// adapter items receive the fetched resources.
												mAdapterPhotos.mItems
													.Where(x => x.PostId == item.PostId)
													.Select(x => { x.Resources = item.Resources; return x; })
													.ToList();
												mAdapterPhotos.NotifyDataSetChanged();

												// Replaces the matching entry in the cached photo
												// list and saves it, so the next non-download load
												// already has the file data.
												DataHelper.CachedListData<BIPhoto> cache = DataHelper.GetCachedListData<BIPhoto>("latest_photos.txt", TelleLioApp.Auth.UserId);

												if (cache != null) {
													List<BIPhoto> test = cache.Data;

													if (test.Where(x => x.PostId == item.PostId).FirstOrDefault() != null) {
														int ix = test.FindIndex(x => x.PostId == item.PostId);
														test[ix] = item;
														DataHelper.SaveCachedListData(test, "latest_photos.txt", TelleLioApp.Auth.UserId);
													}
												}
											}
										});
									}
								}
							}
						});
					}
					else {
						llPhotosBar.Visibility = ViewStates.Gone;
					}
				}));
			});
		}

		/// <summary>
		/// Same flow as SetupPromos, for the video pager and its cache file.
		/// </summary>
		private void SetupVideos(View view, bool pInitialLoad)
		{
			bool shouldDownload = DataHelper.ShouldUpdateArea(BIAppAreas.Videos, TelleLioApp.Auth);
			int screenPx = StaticHelper.GetScreenWidthPx();

			mTLVideos.Visibility = ViewStates.Gone;

			ThreadPool.QueueUserWorkItem(async state => {
				List<BIVideo> list = new List<BIVideo>();
				if (shouldDownload) {
					List<BIVideo> posts = await DataHelper.DownloadLatestVideos(TelleLioApp.Auth, screenPx);
					list = posts;
				}
				else {
					list = DataHelper.GetLatestVideos(TelleLioApp.Auth);
				}

				mActivity.RunOnUiThread(new Action(() => {
					mAdapterVideos = new HomeGalleryAdapter(mActivity, list);

					if (pInitialLoad || shouldDownload) {
						mVPVideos.Adapter = mAdapterVideos;
						mAdapterVideos.NotifyDataSetChanged();
					}

					if (list.Count > 0) {
						if (list.Count > 1) {
							mTLVideos.Visibility = ViewStates.Visible;
						}
						else {
							// Unlike the other sliders, a single video hides the dots with Gone,
							// so the indicator takes no space.
							mTLVideos.Visibility = ViewStates.Gone;
						}

						ThreadPool.QueueUserWorkItem(async state1 => {
							foreach (var item in list.ToList()) {
								// Refetch rule: a fresh download or any resource without FileData;
								// an empty Resources list counts as complete.
								if (shouldDownload || !item.Resources.All(x => x.FileData != null)) {
									var ret2 = await DataHelper.GetPostResources(TelleLioApp.Auth, item.PostId, screenPx);
									item.Resources = ret2;

									if (mActivity != null) {
										mActivity.RunOnUiThread(() => {
											if (ret2.Count > 0) {
												// ToList makes the Select run so the matching
												// adapter items receive the fetched resources.
												mAdapterVideos.mItems
													.Where(x => x.PostId == item.PostId)
													.Select(x => { x.Resources = item.Resources; return x; })
													.ToList();
												mAdapterVideos.NotifyDataSetChanged();

												// Replaces the matching entry in the cached video
												// list and saves it.
												DataHelper.CachedListData<BIVideo> cache = DataHelper.GetCachedListData<BIVideo>("latest_videos.txt", TelleLioApp.Auth.UserId);

												if (cache != null) {
													List<BIVideo> test = cache.Data;

													if (test.Where(x => x.PostId == item.PostId).FirstOrDefault() != null) {
														int ix = test.FindIndex(x => x.PostId == item.PostId);
														test[ix] = item;
														DataHelper.SaveCachedListData(test, "latest_videos.txt", TelleLioApp.Auth.UserId);
													}
												}
											}
										});
									}
								}
							}

							if (mActivity != null) {
								mActivity.RunOnUiThread(new Action(() => {
									mAdapterVideos.NotifyDataSetChanged();
								}));
							}
						});
					}
					else {
						llVideosBar.Visibility = ViewStates.Gone;
					}
				}));
			});
		}

		/// <summary>
		/// Same flow as SetupPromos, for the blog pager and its cache file. RedrawView also hides
		/// the blog bar when the company turns blogs off.
		/// </summary>
		private void SetupBlogs(View view, bool pInitialLoad)
		{
			bool shouldDownload = DataHelper.ShouldUpdateArea(BIAppAreas.Blogs, TelleLioApp.Auth);
			int screenPx = StaticHelper.GetScreenWidthPx();

			mTLBlogs.Visibility = ViewStates.Gone;

			ThreadPool.QueueUserWorkItem(async state => {
				List<BIBlog> list = new List<BIBlog>();
				if (shouldDownload) {
					List<BIBlog> posts = await DataHelper.DownloadLatestBlogs(TelleLioApp.Auth, screenPx);
					list = posts;
				}
				else {
					list = DataHelper.GetLatestBlogs(TelleLioApp.Auth);
				}

				mActivity.RunOnUiThread(new Action(() => {
					mAdapterBlogs = new HomeGalleryAdapter(mActivity, list);

					if (pInitialLoad || shouldDownload) {
						mVPBlogs.Adapter = mAdapterBlogs;
						mAdapterBlogs.NotifyDataSetChanged();
					}

					if (list.Count > 0) {
						if (list.Count > 1) {
							mTLBlogs.Visibility = ViewStates.Visible;
						}
						else {
							mTLBlogs.Visibility = ViewStates.Invisible;
						}

						ThreadPool.QueueUserWorkItem(async state1 => {
							foreach (var item in list.ToList()) {
								// Refetch rule: a fresh download or any resource without FileData;
								// an empty Resources list counts as complete.
								if (shouldDownload || !item.Resources.All(x => x.FileData != null)) {
									var ret2 = await DataHelper.GetPostResources(TelleLioApp.Auth, item.PostId, screenPx);
									item.Resources = ret2;

									if (mActivity != null) {
										mActivity.RunOnUiThread(() => {
											if (ret2.Count > 0) {
												// ToList makes the Select run so the matching
												// adapter items receive the fetched resources.
												mAdapterBlogs.mItems
													.Where(x => x.PostId == item.PostId)
													.Select(x => { x.Resources = item.Resources; return x; })
													.ToList();
												mAdapterBlogs.NotifyDataSetChanged();

												// Replaces the matching entry in the cached blog
												// list and saves it.
												DataHelper.CachedListData<BIBlog> cache = DataHelper.GetCachedListData<BIBlog>("latest_blogs.txt", TelleLioApp.Auth.UserId);

												if (cache != null) {
													List<BIBlog> test = cache.Data;

													if (test.Where(x => x.PostId == item.PostId).FirstOrDefault() != null) {
														int ix = test.FindIndex(x => x.PostId == item.PostId);
														test[ix] = item;
														DataHelper.SaveCachedListData(test, "latest_blogs.txt", TelleLioApp.Auth.UserId);
													}
												}
											}
										});

									}
								}
							}

							if (mActivity != null) {
								mActivity.RunOnUiThread(new Action(() => {
									mAdapterBlogs.NotifyDataSetChanged();
								}));
							}
						});
					}
					else {
						llBlogBar.Visibility = ViewStates.Gone;
					}
				}));
			});
		}
		#endregion

		/// <summary>
		/// Applies the current company's feature flags to each home section and the toolbar cart
		/// icon. With no current company nothing changes.
		/// </summary>
		private void RedrawView()
		{
			APPCompany currentComp = TelleLioApp.CurrentCompany;

			if (currentComp != null) {
				// Blogs
				llBlogBar.Visibility = currentComp.ShowBlog ? ViewStates.Visible : ViewStates.Gone;

				// Status
				llStatusBar.Visibility = ViewStates.Gone;
				// The loyalty bar needs both the company flag and a non-blank loyalty level on the
				// current user.
				if (currentComp.ShowLoyalty && TelleLioApp.CurrentUser != null && !string.IsNullOrWhiteSpace(TelleLioApp.CurrentUser.LoyaltyLevel)) {
					llStatusBar.Visibility = ViewStates.Visible;
				}

				// Photos
				llPhotosBar.Visibility = currentComp.ShowPhotos ? ViewStates.Visible : ViewStates.Gone;

				// Promos
				llPromosBar.Visibility = currentComp.ShowPromo ? ViewStates.Visible : ViewStates.Gone;

				// Shop
				ivMenuCart.Visibility = currentComp.ShowShop ? ViewStates.Visible : ViewStates.Gone;

				// Videos
				llVideosBar.Visibility = currentComp.ShowVideos ? ViewStates.Visible : ViewStates.Gone;

				// Sounds
				ImageView ivToolbarAudio = mActivity.FindViewById<ImageView>(Resource.Id.ivToolbarAudio);
			}
		}

		private void GetAppointments()
		{
			// Reads the cache synchronously on the calling thread so the list shows at once,
			// before any network work.
			DataHelper.CachedListData<APPScheduleListItem> cached = DataHelper.GetCachedListData<APPScheduleListItem>("cached_client_scheduled", TelleLioApp.Auth.UserId);
			if (cached != null && cached.Data != null) {
				// Bind
				List<APPScheduleListItem> items = cached.Data
					.Where(r => r.AppointmentDate <= DateTime.Now.AddMonths(3))
					.OrderBy(r => r.AppointmentDate)
					.ThenBy(r => r.StartTime)
					.ToList();

				mAdapterAppointments = new HomeAppointmentsAdapter(mActivity, items);
				lsvAppointments.Adapter = mAdapterAppointments;
				mAdapterAppointments.NotifyDataSetChanged();

				// Set badge
				List<APPScheduleListItem> confirmed = cached.Data
					.Where(x => x.Type == ScheduleItemType.Appointment && x.IsConfirmed && !x.IsCompleted)
					.ToList();

				List<APPScheduleListItem> pending = cached.Data
					.Where(x => x.Type == ScheduleItemType.Appointment && !x.IsConfirmed && !x.IsCompleted)
					.ToList();

				if (mActivity is HomeActivity) {
					(mActivity as HomeActivity).UpdateTabBadge(HomeTabs.Appointments, confirmed.Count + pending.Count);
				}
			}

			// The download and the chat refresh run in sequence on a pool thread, whether or not a
			// cache was found.
			ThreadPool.QueueUserWorkItem(async state => {
				await DownloadAppointments();
				await TryRedownloadingChats();
			});
		}

		/// <summary>
		/// Offline, the list is left as it is but vehicle status still runs. A null result returns
		/// before GetVehicleStatus. Exceptions are only written to the console, so callers such as
		/// the refresh handler carry on.
		/// </summary>
		private async Task DownloadAppointments()
		{
			try
			{
				if(CrossConnectivity.Current.IsConnected)
				{
					List<APPScheduleListItem> ret = await DataHelper.GetAllAppointmentsAndReminders(TelleLioApp.Auth);
					if (ret == null) {
						return;
					}

					var confirmed = ret.Where(x => x.Type == ScheduleItemType.Appointment && x.IsConfirmed && !x.IsCompleted).ToList();
					var pending = ret.Where(x => x.Type == ScheduleItemType.Appointment && !x.IsConfirmed && !x.IsCompleted).ToList();

					var items = ret
						.Where(r => r.AppointmentDate <= DateTime.Now.AddMonths(3))
						.OrderBy(r => r.AppointmentDate)
						.ThenBy(r => r.StartTime)
						.ToList();

					// The full, unfiltered result is cached; GetAppointments filters it again each
					// time it reads.
					DataHelper.SaveCachedListData(ret, "cached_client_scheduled", TelleLioApp.Auth.UserId);

					// The adapter is built on the calling thread, a pool thread when called from
					// GetAppointments, and attached to the list only on the UI thread.
					mAdapterAppointments = new HomeAppointmentsAdapter(mActivity, items);

					// Update UI
					mActivity.RunOnUiThread(() => {
						lsvAppointments.Adapter = mAdapterAppointments;
						mAdapterAppointments.NotifyDataSetChanged();

						if (mActivity is HomeActivity) {
							(mActivity as HomeActivity).UpdateTabBadge(HomeTabs.Appointments, confirmed.Count + pending.Count);
						}
					});
				}

				GetVehicleStatus();
			}
			catch (TaskCanceledException ex) {
				Console.WriteLine(ex.Message);
			}
			catch (Exception ex) {
				Console.WriteLine(ex.Message);
			}
		}

		private void AddAccount(object sender, EventArgs e)
		{
			// Opens the business screen with the flag set to true for the add-account case.
			BusinessActivity.OpenActivity(this.Context, true);
		}
		#endregion

		/// <summary>
		/// Rebuilds the account switcher from saved logins matched to locally stored companies. A
		/// login whose company is not stored locally gets no row.
		/// </summary>
		private void SetupAccounts()
		{
			ThreadPool.QueueUserWorkItem(async state => {
				var companies = await (await APPCompanyService.NewService()).GetAll();
				var accounts = TelleLioApp.Auth.GetAllSavedAccounts();

				mActivity.RunOnUiThread(() => {
					List<AccountItem> items = new List<AccountItem>();

					foreach (Account acc in accounts) {
						LocalAuth auth = new LocalAuth(acc);

						APPCompany comp = companies.Where(x => x.CompanyId == auth.CompanyId).FirstOrDefault();
						if (comp != null) {
							BIGenericCount badgeInfo = null;
							// Badge numbers come from the last DownloadAllUnread if it has run;
							// otherwise each row starts at 0.
							if (mBadgeCounts != null) {
								badgeInfo = mBadgeCounts.Where(x => x.CompanyId == auth.CompanyId).FirstOrDefault();
							}

							items.Add(new AccountItem() {
								CompanyId = auth.CompanyId,
								CompanyName = comp.CompanyName,
								UserId = auth.UserId,
								Username = auth.UserName,
								ClearPassword = auth.ClearPassword,
								Photo = comp.Logo,
								LoginMethod = auth.LoginMethod,
								IsCurrent = auth.UserName == TelleLioApp.Auth.UserName && auth.CompanyId == TelleLioApp.Auth.CompanyId,
								OpenAppointments = (badgeInfo != null ? badgeInfo.OpenAppointmentCount : 0),
								UnreadChats = (badgeInfo != null ? badgeInfo.UnreadChatCount : 0)
							});
						}
					}

					lvAccounts.Divider = null;
					// A fresh adapter replaces the old one; DownloadAllUnread looks rows up in its
					// mItems by company id.
					mAccountListAdapter = new AccountListAdapter(mActivity, items);
					lvAccounts.Adapter = mAccountListAdapter;
					mAccountListAdapter.NotifyDataSetChanged();
				});
			});
		}

		private void SelectedAccount(object sender, AdapterView.ItemClickEventArgs e)
		{
			// Uses e.Position; the add-business button is a footer view and is wired to its own
			// click handler.
			AccountItem item = mAccountListAdapter[e.Position];
			if (item.IsCurrent) { return; } // It's already the current one

			e.View.ShowSelectedView();

			var deviceId = StaticPreferences.GetCurrentFirebaseToken(mActivity);
			var deviceName = StaticHelper.GetDeviceType();

			ProgressDialog progress = StaticHelper.GetLoadingDialog(mActivity);

			// The list is closed before the login starts, so it slides away while the loading
			// dialog shows.
			CloseAccountList();

			ThreadPool.QueueUserWorkItem(async state => {
				SvcReturn loginRet = await WebHandler.Instance.Login(item.CompanyId, item.Username, item.ClearPassword, deviceId, deviceName, item.LoginMethod);

				if (loginRet != null) {
					if (loginRet.Success) {
						// Remember Me
						LocalAuth AuthService = new LocalAuth(mActivity.PackageName);
						AuthService.SaveCredentials(
							item.Username,
							item.ClearPassword,
							item.CompanyId,
							StaticHelper.GetDeviceID(),
							StaticHelper.GetScreenWidthPx(),
							StaticHelper.GetDeviceType(),
							new APPUser(loginRet),
							1,
							"");

						ISharedPreferencesEditor editor = PreferenceManager.GetDefaultSharedPreferences(mActivity).Edit();
						editor.PutBoolean(StaticPreferences.userLoggedKey, true);
						editor.Commit();

						// NEW LOGIN
						LocalAuth auth = new LocalAuth(mActivity.ApplicationContext.PackageName);
						TelleLioApp.Auth = auth;

						// Company and user are replaced only when local data is found; otherwise
						// the previous values stay.
						APPCompany comp = await DataHelper.GetLocalCompanyData(auth);
						if (comp != null) {
							TelleLioApp.CurrentCompany = comp;
						}

						APPUser user = await DataHelper.GetLocalUserData(auth);
						if (user != null) {
							TelleLioApp.CurrentUser = user;
						}

						// Reloads the staff list, excluding customer-role users, then syncs local
						// data and reconnects chat for the new account.
						TelleLioApp.AllStaff = await (await APPUserService.NewService()).GetAllWithChildren(x => x.RoleId != Roles.CustomerUser, true);

						DataHelper.SyncLocalData(auth, true);

						// Connect to Chat
						TelleLioApp.ConnectToChatHub();

						mActivity.RunOnUiThread(() => {
							progress.Dismiss();

							Intent intent = new Intent(mActivity, typeof(HomeActivity));
							// NewTask with ClearTask restarts HomeActivity on an empty back stack,
							// so screens from the previous account cannot be returned to.
							intent.SetFlags(ActivityFlags.NewTask | ActivityFlags.ClearTask);
							StartActivity(intent);
						});
					}
					else {
						// Each of the three outcomes, success, rejected login or no reply,
						// dismisses the loading dialog on the UI thread.
						mActivity.RunOnUiThread(() => {
							mActivity.Alert(AppLocalization.Labels.usr_login_failed, loginRet.Message);
							progress.Dismiss();
						});
					}
				}
				else {
					mActivity.RunOnUiThread(() => {
						mActivity.Alert(AppLocalization.Labels.common_itsUsNotYou, AppLocalization.Messages.common_connectionError_login);
						progress.Dismiss();
					});
				}
			});
		}

		private void OpenAccountList()
		{
			// Animates the list's margin to 0, bringing it fully into view, and shows the overlay
			// to catch outside taps.
			mFloatingViewAnimation.Set(null, null, null, 0, 500);
			llAccounts.StartAnimation(mFloatingViewAnimation);
			ivAccountArrow.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.icon_expand));

			vwAccountsOverlay.Visibility = ViewStates.Visible;

			mIsAccountListUp = true;
		}

		private void CloseAccountList()
		{
			// Moves the list up by exactly its measured height, so a list 300px tall ends at
			// margin -300, just out of view.
			mFloatingViewAnimation.Set(null, null, null, -llAccounts.MeasuredHeight, 500);
			llAccounts.StartAnimation(mFloatingViewAnimation);
			ivAccountArrow.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.icon_collapse));

			vwAccountsOverlay.Visibility = ViewStates.Gone;

			mIsAccountListUp = false;
		}

		private void GetVehicleStatus()
		{
			// Runs only for automotive companies. It is called from pool threads, so even the
			// cached display goes through RunOnUiThread.
			if (TelleLioApp.CurrentCompany.IsAutomotive) {
				// Show cached data first
				DataHelper.CachedListData<VehicleStatusReturn> cached = DataHelper.GetCachedListData<VehicleStatusReturn>("vehicle_status_data", TelleLioApp.Auth.UserId);
				if (cached != null) {
					mActivity.RunOnUiThread(() => {
						DisplayVehicleStatus(cached.Data);
					});
				}

				ThreadPool.QueueUserWorkItem(async state => {
					BIVehicleStatusReturn compRet = await WebHandler.Instance.SimplicityCheckVehicleStatus(TelleLioApp.Auth, TelleLioApp.Auth.UserId);

					mActivity.RunOnUiThread(() => {
						// Fresh data replaces the cache and the display only on success; on
						// failure the cached rows stay on screen.
						if (compRet != null && compRet.Success) {
							DataHelper.SaveCachedListData(compRet.Items, "vehicle_status_data", TelleLioApp.Auth.UserId);
							DisplayVehicleStatus(compRet.Items);
						}
					});
				});
			}
		}

		private void DisplayVehicleStatus(List<VehicleStatusReturn> pItems)
		{
			// A null list leaves the current rows; otherwise the wrapper is cleared and rebuilt.
			// Items whose trimmed status code is "N" are skipped.
			if (pItems != null) {
				llVehicleStatus.RemoveAllViews();
				
				foreach (VehicleStatusReturn item in pItems.Where(r => r.CurrentStatusCode.Trim() != "N")) {
					ViewGroup itemView = (ViewGroup)LayoutInflater.From(mActivity).Inflate(Resource.Layout.custom_appointment_status, null);

					VehicleStatusView statusView = new VehicleStatusView(itemView);
					// This cast requires the host activity to derive from BaseActivity.
					statusView.SetContent((BaseActivity)mActivity, item, false);
					llVehicleStatus.AddView(itemView);
				}
			}
		}
	}
}
