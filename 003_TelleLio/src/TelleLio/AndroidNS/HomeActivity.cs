/*
 * Runs the signed-in home screen: a tab bar over a view pager of root fragments, plus a side
 * drawer with the user's profile summary, menu entries, home-location header, contact, review and
 * logout actions. OnCreate builds all of it from BookItApp's current auth, user, company and
 * theme, then passes any pending notifications to the shared handlers. Tab icons, pager fragments
 * and badge positions follow the same order and the same chat and classes flags, so they must
 * change together. Drawer entries route ids through SetCurrentPage, and the home-location picker
 * round-trips through SelectListActivity and OnActivityResult. Background work runs on the thread
 * pool and returns to the UI thread before it touches views.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Preferences;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.Content;
using AndroidX.DrawerLayout.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using Google.Android.Material.Tabs;
using Newtonsoft.Json;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.WebServices;
using Xamarin.Auth;
using MenuItem = SharedCore.Helper.MenuItem;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Main", MainLauncher = false, Icon = "@drawable/ic_launcher", Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class HomeActivity : BaseActivity
    {
        /// <summary>
        /// Request code for the call-phone permission; OnRequestPermissionsResult matches on it
        /// before placing the call.
        /// </summary>
        const int REQUEST_PERMISSION_CALL = 101;
        /// <summary>
        /// Request code for the home-location picker; OnActivityResult only handles results
        /// carrying this code.
        /// </summary>
        const int RESULT_SELECT_HOME_LOCATION = 901;

        TabLayout mTabLayout;
        ViewPager mViewPager;
        MainPagerAdapter mPageAdapter;
        RootFragment mRootFragment;
        DrawerLayout mDrawerLayout;
        ListView mDrawerList;
        LinearLayout mDrawerListHolder;
        public MainMenuAdapter mMainMenuAdapter;
        ActionBarDrawerToggle mDrawerToggle;
        /// <summary>
        /// Location used by Contact Us, Find Us and the drawer header. OnCreate starts it as an
        /// empty object, so the null checks on its Address and PhoneNumber don't hit a null
        /// location.
        /// </summary>
        APPCompanyLocation mHomeLocation;
        /// <summary>
        /// Stores fetched when the header is tapped. OnActivityResult looks the picked id up in
        /// this list, so it must still hold the list that built the picker items.
        /// </summary>
        List<APPCompanyLocation> mAvailableStores;

        /// <summary>
        /// Backs the drawer adapter. A tapped row's position indexes this list directly, so the
        /// list and the adapter must be built from the same instance.
        /// </summary>
        List<MenuItem> menuItems;
        ThemeTextView txtCompanyName, tvHomeLocation, tvHomeAddress1, tvHomeAddress2;
        LinearLayout llReviewOnGoogle;
        ThemeTextView tvReviewOnGoogle;
        Button btnLogout, btnLogoutAllAccounts;

        /// <summary>
        /// Stays false until the first OnResume. That first resume skips the drawer refresh,
        /// because OnCreate has just filled the drawer.
        /// </summary>
        bool mInitLoadDone;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            SetContentView(Resource.Layout.side_menu_main);

            ThemeHelper.SetCustomFont(FindViewById<ViewGroup>(Resource.Id.drawer_layout), this);

            var a = BookItApp.Auth;
            var user = BookItApp.CurrentUser;
            var company = BookItApp.CurrentCompany;

            // Stays an empty placeholder until a home location that has an address is found or
            // picked.
            mHomeLocation = new APPCompanyLocation();

            var homeLocView = FindViewById<LinearLayout>(Resource.Id.ll_nav_header);
            // Tapping the header loads the company's stores in the background and opens the picker
            // only when there is more than one store to choose from.
            homeLocView.Click += (s, e) =>
                {
                    Intent intent = new Intent(this, typeof(SelectListActivity));
                    var progress = StaticHelper.GetLoadingDialog(this);
                    ThreadPool.QueueUserWorkItem(async state =>
                    {
                        // Runs off the UI thread, so the result has to go back through
                        // RunOnUiThread before any view or dialog is touched.
                        mAvailableStores = await DataHelper.GetCompanyLocations(BookItApp.Auth);

                        RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            if (mAvailableStores.Count > 0)
                            {
                                // With exactly one store there is nothing to choose, so no picker
                                // opens and the progress dialog is only dismissed.
                                if (mAvailableStores.Count > 1)
                                {
                                    // Each store becomes a picker row keyed by LocationId, with
                                    // its address text or an empty string. OnActivityResult uses
                                    // that key to find the store again.
                                    var items = mAvailableStores.Select(x => new SelectListItem(x.LocationId, x.LocationName, x.Address != null ? x.Address.ToString() : "", null, "")).ToList();
                                    intent.PutExtra("items", JsonConvert.SerializeObject(items));
                                    StartActivityForResult(intent, RESULT_SELECT_HOME_LOCATION);
                                }

                                progress.Dismiss();
                            }
                        });
                    });
                };


            txtCompanyName = homeLocView.FindViewById<ThemeTextView>(Resource.Id.tv_locationName);
            tvHomeLocation = homeLocView.FindViewById<ThemeTextView>(Resource.Id.tv_headerTitle);
            tvHomeAddress1 = homeLocView.FindViewById<ThemeTextView>(Resource.Id.tv_headerAddress1);
            tvHomeAddress2 = homeLocView.FindViewById<ThemeTextView>(Resource.Id.tv_headerAddress2);

            txtCompanyName.Type = LabelType.TitleText;
            tvHomeLocation.Type = LabelType.SubtitleText;
            // The company name is hidden by default and shown only in the Catalog app type.
            txtCompanyName.Visibility = ViewStates.Gone;

            if (SharedConfig.AppType == AppType.Catalog)
            {
                txtCompanyName.Text = company.CompanyName;
                txtCompanyName.Visibility = ViewStates.Visible;
            }

            // A cached HomeLocation on the user is shown at once. mHomeLocation only takes it when
            // the address is present, which is what Find Us and Contact Us depend on.
            if (user.HomeLocation != null)
            {
                tvHomeLocation.Text = user.HomeLocation.LocationName;
                if (user.HomeLocation.Address != null)
                {
                    // The first line reads "{Address1}, {City} {ProvinceName}" and the second
                    // reads "{PostalCode}, {CountryName}". The same format is used wherever the
                    // header is refreshed.
                    tvHomeAddress1.Text = string.Format("{0}, {1} {2}", user.HomeLocation.Address.Address1, user.HomeLocation.Address.City, user.HomeLocation.Address.ProvinceName);
                    tvHomeAddress2.Text = string.Format("{0}, {1}", user.HomeLocation.Address.PostalCode, user.HomeLocation.Address.CountryName);
                    mHomeLocation = user.HomeLocation;
                }
            }
            else if (user.HomeLocationId > 0)
            {
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    var svc = await APPCompanyLocationService.NewService();
                    var location = await svc.Get(x => x.LocationId == user.HomeLocationId);
                    RunOnUiThread(() =>
                    {
                        if (location != null)
                        {
                            tvHomeLocation.Text = location.LocationName;
                            if (location.Address != null)
                            {
                                tvHomeAddress1.Text = string.Format("{0}, {1} {2}", location.Address.Address1, location.Address.City, location.Address.ProvinceName);
                                tvHomeAddress2.Text = string.Format("{0}, {1}", location.Address.PostalCode, location.Address.CountryName);
                                mHomeLocation = location;
                            }
                            // The location is cached on the user even without an address, although
                            // mHomeLocation then stays the empty placeholder.
                            user.HomeLocation = location;
                        }
                    });
                });
            }

            llReviewOnGoogle = FindViewById<LinearLayout>(Resource.Id.ll_google_review);
            tvReviewOnGoogle = FindViewById<ThemeTextView>(Resource.Id.tv_google_review);
            // The Google review row stays hidden unless the company has a non-blank review link.
            llReviewOnGoogle.Visibility = ViewStates.Gone;
            if (!String.IsNullOrWhiteSpace(BookItApp.CurrentCompany.GoogleReviewLink))
            {
                llReviewOnGoogle.Visibility = ViewStates.Visible;
                llReviewOnGoogle.Clickable = true;
                llReviewOnGoogle.Click += (s, e) =>
                {
                    StaticHelper.GoToLink(this, BookItApp.CurrentCompany.GoogleReviewLink);
                };
                tvReviewOnGoogle.Text = AppLocalization.Labels.menu_reviewUsOnGoogle;
            }

            btnLogout = FindViewById<Button>(Resource.Id.btnLogout);
            btnLogoutAllAccounts = FindViewById<Button>(Resource.Id.btnLogoutAllAccounts);
            // Each logout button gets two Click handlers: this one passes an id through
            // SetCurrentPage, and the one below opens the confirmation prompt.
            btnLogout.Click += (s, e) => SetCurrentPage(9000, null);
            btnLogoutAllAccounts.Click += (s, e) => SetCurrentPage(9001, null);
            btnLogout.Text = AppLocalization.Labels.menu_logout;
            btnLogoutAllAccounts.Text = AppLocalization.Labels.common_logoutAllAccounts;

            btnLogout.SetAllCaps(false);
            btnLogoutAllAccounts.SetAllCaps(false);

            btnLogout.SetTextColor(BookItApp.Theme.iOSLinkColor);
            btnLogoutAllAccounts.SetTextColor(BookItApp.Theme.iOSLinkColor);

            btnLogout.Click += (s, e) => Logout();
            btnLogoutAllAccounts.Click += (s, e) => LogoutAllAccounts();
            // Logging out of all accounts is offered only in the Catalog app type when more than
            // one account is saved. In that case the single-logout label also names the current
            // company.
            btnLogoutAllAccounts.Visibility = ViewStates.Gone;

            if (SharedConfig.AppType == AppType.Catalog && BookItApp.Auth.NumberOfAccountsSaved() > 1)
            {
                btnLogoutAllAccounts.Visibility = ViewStates.Visible;
                btnLogout.Text = AppLocalization.Labels.menu_logout + " " + BookItApp.CurrentCompany.CompanyName;
            }

            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            mTabLayout = FindViewById<TabLayout>(Resource.Id.tlIcon);
            mViewPager = FindViewById<ViewPager>(Resource.Id.vp_horizontal_ntb);
            // Tabs drive the pager through TabLayout_TabSelected rather than through direct
            // interaction with the pager.
            mViewPager.Enabled = false;

            // Must run before SetupWithViewPager, because the tabs are created from the adapter's
            // pages.
            SetupViewPager(mViewPager);
            mViewPager.AddOnPageChangeListener(new TabLayout.TabLayoutOnPageChangeListener(mTabLayout));
            mViewPager.AddOnPageChangeListener(new FragmentPageListener(mPageAdapter));
            mTabLayout.TabSelected += TabLayout_TabSelected;
            mTabLayout.SetSelectedTabIndicatorColor((int)theme.PrimaryColor);
            mTabLayout.SetupWithViewPager(mViewPager);

            Color tabColor = BookItApp.Theme.TabBarTextColor; 

            // The running index i mirrors the AddFragment order in SetupViewPager, including the
            // chat and classes flags. For example, with chat off and classes on there are four
            // tabs, and the classes icon goes on tab 3.
            var i = 0;
            mTabLayout.GetTabAt(i++).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_home, tabColor, 0, preferredSize: 20));
            mTabLayout.GetTabAt(i++).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_bookings, tabColor, 0, preferredSize: 20));
            mTabLayout.GetTabAt(i++).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_services, tabColor, 0, preferredSize: 20));
            if (BookItApp.CurrentCompany.HasInAppChat)
                mTabLayout.GetTabAt(i++).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_chat, tabColor, 0, preferredSize: 20));
            if (BookItApp.CurrentCompany.ShowClasses)
                mTabLayout.GetTabAt(i++).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.strength, tabColor, 0, preferredSize: 20));

            ThemeHelper.SetViewColors(this, theme.TabBarColor, theme.TabBarTextColor, mTabLayout);

            mDrawerLayout = FindViewById<DrawerLayout>(Resource.Id.drawer_layout);
            mDrawerListHolder = FindViewById<LinearLayout>(Resource.Id.drawerListHolder);
            mDrawerList = FindViewById<ListView>(Resource.Id.left_drawer);

            Button btnReferral = FindViewById<Button>(Resource.Id.btn_referral);
            btnReferral.TextSize = 10;
            btnReferral.Text = string.Format(AppLocalization.Labels.menu_referralCode, user.ReferralCode);
            btnReferral.SetTextColor(theme.NavBarTextColor);
            btnReferral.Click += (s, e) =>
            {
                // The default share text uses the brand name. The Catalog app type swaps in a
                // generic message that adds the company name and id, and both include the iOS and
                // Android app links.
                string text = string.Format(AppLocalization.Messages.menu_referralCodeShare, BrandProperties.CompanyName, user.ReferralCode,
                    BookItApp.CurrentCompany.iOSAppLink, BookItApp.CurrentCompany.AndroidAppLink);

                if (SharedConfig.AppType == AppType.Catalog)
                    text = string.Format(AppLocalization.Messages.menu_referralCodeShareGeneric, company.CompanyName, user.ReferralCode, company.CompanyId,
                        BookItApp.CurrentCompany.iOSAppLink, BookItApp.CurrentCompany.AndroidAppLink);

                Intent sendIntent = new Intent();
                sendIntent.SetAction(Intent.ActionSend);
                sendIntent.SetType("text/plain");
                sendIntent.PutExtra(Intent.ExtraText, text);
                // Sends plain text through the system share chooser, with an empty chooser title.
                StartActivity(Intent.CreateChooser(sendIntent, ""));
            };

            LinearLayout llHeader = FindViewById<LinearLayout>(Resource.Id.llHeader);

            llHeader.SetBackgroundColor(theme.NavBarColor);

            var ivCall = FindViewById<ImageView>(Resource.Id.ivCall);
            var ivGlobe = FindViewById<ImageView>(Resource.Id.ivGLobe);
            var ivLocation = FindViewById<ImageView>(Resource.Id.ivLocation);

            List<ImageView> imageViews = new List<ImageView>();
            imageViews.Add(ivCall);
            imageViews.Add(ivGlobe);
            imageViews.Add(ivLocation);
            foreach (var iv in imageViews)
            {
                // Mutate stops the tint from changing other views that share the same drawable
                // resource.
                var drawableImg = iv.Drawable.Mutate();
                drawableImg.SetColorFilter(new PorterDuffColorFilter(theme.NavBarTextColor, PorterDuff.Mode.SrcIn));
                iv.SetImageDrawable(drawableImg);
            }

            mDrawerList.ItemClick += MDrawerList_ItemClick;

            // A custom toggle subclass is attached as the drawer listener. See
            // MyActionBarDrawerToggle for its empty callbacks.
            mDrawerToggle = new MyActionBarDrawerToggle(this, mDrawerLayout, Resource.String.drawer_open, Resource.String.drawer_close);
            mDrawerLayout.AddDrawerListener(mDrawerToggle);

            ThemeTextView tvContact = FindViewById<ThemeTextView>(Resource.Id.tvContact);
            ThemeTextView tvFind = FindViewById<ThemeTextView>(Resource.Id.tvFindUs);

            tvContact.Type = LabelType.SubtitleText;
            tvFind.Type = LabelType.SubtitleText;
            tvContact.Text = AppLocalization.Labels.menu_contactUs;
            tvFind.Text = AppLocalization.Labels.menu_findUs;

            tvContact.Clickable = true;
            tvFind.Clickable = true;

            tvContact.Click += ContactUs;
            tvFind.Click += FindUs;

            SetDrawerUserDetails(user);

            // Pending notifications are handled only after the views, pager and drawer exist,
            // because handlers may navigate within this activity.
            BookItApp.HandlePendingNotifications(this);
            CheckIntent();
        }

        /// <summary>
        /// Fills the drawer header from the given user: name, photo, referral count, most-booked
        /// service and loyalty block. It then rebuilds the menu list, so each call also replaces
        /// the drawer adapter.
        /// </summary>
        public void SetDrawerUserDetails(APPUser user)
        {
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            //Set Customer name
            ThemeTextView tvCust = FindViewById<ThemeTextView>(Resource.Id.tvCustomerName);
            tvCust.Text = user.FirstName + " " + user.LastName;
            tvCust.Type = LabelType.TitleText;
            tvCust.SetTextColor(theme.NavBarTextColor);

            //Set profile image
            var imgProfile = FindViewById<ImageView>(Resource.Id.ivProfile);
            if (user.Photo != null)
            {
                // The 50x50 target is written into the options, and the sample size for decoding
                // the stored photo bytes is derived from it.
                BitmapFactory.Options options = new BitmapFactory.Options();
                int size = 50;
                options.OutHeight = size;
                options.OutWidth = size;
                options.InSampleSize = StaticHelper.CalculateInSampleSize(options, size, size);
                using (Bitmap bitmap = BitmapFactory.DecodeByteArray(user.Photo, 0, user.Photo.Length, options))
                {
                    imgProfile.SetImageBitmap(bitmap);
                }
            }

            //Referral count
            ThemeTextView tvRefCount = FindViewById<ThemeTextView>(Resource.Id.tvReferrals);
            ThemeTextView tvLastService = FindViewById<ThemeTextView>(Resource.Id.tvOrderNumbers);
            ThemeTextView tvLoyaltyLevelTitle = FindViewById<ThemeTextView>(Resource.Id.tvMembership);
            ThemeTextView tvLoyaltyLevelDetail = FindViewById<ThemeTextView>(Resource.Id.tvMembershipNumbers);

            tvRefCount.Text = string.Format(AppLocalization.Labels.menu_referralsCount, user.ReferralCount);
            // Starts as the "nothing booked" label and is replaced only when the most-booked
            // service has a positive id and a non-blank name.
            tvLastService.Text = AppLocalization.Labels.usr_svc_nothingBooked;
            tvRefCount.SetTextColor(theme.NavBarTextColor);
            tvLastService.SetTextColor(theme.NavBarTextColor);
            tvLoyaltyLevelTitle.SetTextColor(theme.NavBarTextColor);
            tvLoyaltyLevelDetail.SetTextColor(theme.NavBarTextColor);

            if (user.MostBookedService != null
                && user.MostBookedService.ServiceId > 0
                && !string.IsNullOrWhiteSpace(user.MostBookedService.Name))
            {
                tvLastService.Text = user.MostBookedService.Name;
            }

            LinearLayout llMembership = FindViewById<LinearLayout>(Resource.Id.llMembership);
            // The membership block is hidden unless the user has a loyalty level and the company
            // shows loyalty. Points are then shown as "{points} PTS".
            llMembership.Visibility = ViewStates.Gone;
            if (!string.IsNullOrEmpty(user.LoyaltyLevel) && BookItApp.CurrentCompany.ShowLoyalty)
            {
                tvLoyaltyLevelTitle.Visibility = ViewStates.Visible;
                tvLoyaltyLevelDetail.Visibility = ViewStates.Visible;
                llMembership.Visibility = ViewStates.Visible;

                tvLoyaltyLevelTitle.Text = user.LoyaltyLevel;
                tvLoyaltyLevelDetail.Text = user.LoyaltyPoints + " PTS";
            }

            SetDrawerListItems();
        }

        /// <summary>
        /// Builds the drawer entries in display order. Each entry's Id is what SetCurrentPage
        /// passes to NavigationHelper.ChangePage when the row is tapped.
        /// </summary>
        void SetDrawerListItems()
        {
            menuItems = new List<MenuItem>();
            // Companies with several staff get the Account page, and other companies go straight
            // to EditUserAccount under the same label.
            if(BookItApp.CurrentCompany.HasMultipleStaff)
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_account, (int)MobilePages.Account));
            else
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_account, (int)MobilePages.EditUserAccount));
            menuItems.Add(new MenuItem(AppLocalization.Labels.menu_payment, (int)MobilePages.PayMethods));
            menuItems.Add(new MenuItem(AppLocalization.Labels.menu_activity, (int)MobilePages.Notifications));
            menuItems.Add(new MenuItem(AppLocalization.Labels.menu_history, (int)MobilePages.OrderHistory));
            if (BookItApp.CurrentUser.HasPurchasedPackages)
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_myPackages, (int)MobilePages.MyPackages));
            menuItems.Add(new MenuItem(AppLocalization.Labels.menu_myForms, (int)MobilePages.Forms));
            menuItems.Add(new MenuItem(AppLocalization.Labels.menu_feedback, (int)MobilePages.Feedback));
            // Staff also post to the company's feeds, see their post history and the push inbox.
            if (BookItApp.CurrentUser.RoleId != TelleLio.Models.Enums.Roles.CustomerUser)
            {
                menuItems.Add(new MenuItem(GetString(Resource.String.new_post), NavigationHelper.PAGE_ADMIN_UPLOAD));
                menuItems.Add(new MenuItem(GetString(Resource.String.page_title_admin_manage_history), NavigationHelper.PAGE_ADMIN_POST_HISTORY));
                menuItems.Add(new MenuItem(GetString(Resource.String.menu_inbox), NavigationHelper.PAGE_INBOX));
            }
            // Social entries appear only for non-blank company links, and each one carries an icon
            // name.
            if (!string.IsNullOrWhiteSpace(BookItApp.CurrentCompany.InstagramLink))
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_followUsOnInstagram, 2001, "instagram_brands"));
            if (!string.IsNullOrWhiteSpace(BookItApp.CurrentCompany.FacebookPageLink))
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_likeUsOnFacebook, 2002, "facebook_brands"));
            if (!string.IsNullOrWhiteSpace(BookItApp.CurrentCompany.TikTokProfileLink))
                menuItems.Add(new MenuItem(AppLocalization.Labels.menu_followOnTikTok, 2003, "tiktok_brands"));

            mMainMenuAdapter = new MainMenuAdapter(this, menuItems);
            mDrawerList.Adapter = mMainMenuAdapter;
        }

        /// <summary>
        /// Geocodes the home location's address and opens turn-by-turn navigation in the Google
        /// Maps app. Nothing happens when there is no address or the geocoder returns no
        /// coordinates.
        /// </summary>
        async void FindUs(object sender, EventArgs e)
        {
            if (mHomeLocation.Address != null)
            {
                var addrCoord = await MapsHelper.GetCoordinates(mHomeLocation.Address, "YOUR_GOOGLE_MAPS_API_KEY");
                RunOnUiThread(() =>
                {
                    if (addrCoord != null)
                    {
                        // Builds a google.navigation URI from the latitude and longitude, and sets
                        // the package so that only the Maps app handles the intent.
                        var gmmIntentUri = Android.Net.Uri.Parse(string.Format("google.navigation:q={0},{1}", addrCoord.Latitude, addrCoord.Longitude));
                        var mapIntent = new Intent(Intent.ActionView, gmmIntentUri);
                        mapIntent.SetPackage("com.google.android.apps.maps");
                        StartActivity(mapIntent);
                    }
                });
            }
        }

        /// <summary>
        /// Does nothing without a phone number. Without the call permission it asks for it first,
        /// and the call then happens in OnRequestPermissionsResult.
        /// </summary>
        void ContactUs(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(mHomeLocation.PhoneNumber))
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.CallPhone) != Permission.Granted)
                    RequestPermissions(new string[] { Android.Manifest.Permission.CallPhone }, REQUEST_PERMISSION_CALL);
                else
                    CallHomePhone();
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            if (requestCode == REQUEST_PERMISSION_CALL)
            {
                // Places the call only when the single requested permission was granted. A denial
                // or an empty result leaves the screen as it is.
                if (grantResults.Length == 1 && grantResults[0] == Permission.Granted)
                    CallHomePhone();
            }
            else
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        /// <summary>
        /// Joins the country code and number, then removes every non-digit. Splitting on each
        /// non-digit and joining the pieces turns "+1" and "(555) 123-4567" into "15551234567" for
        /// the tel: URI.
        /// </summary>
        void CallHomePhone()
        {
            var phoneNum = mHomeLocation.CountryCode + mHomeLocation.PhoneNumber;
            var pattern = @"[^\d]";
            var numberOnly = String.Join("", Regex.Split(phoneNum, pattern));
            var callIntent = new Intent(Intent.ActionCall, Android.Net.Uri.Parse("tel:" + numberOnly));
            StartActivity(callIntent);
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Later resumes refresh the drawer from BookItApp.CurrentUser, so changes made on
            // other screens appear when the user returns.
            if (mInitLoadDone)
            {
                SetDrawerUserDetails(BookItApp.CurrentUser);
            }
            else
                mInitLoadDone = true;
        }

        /// <summary>
        /// Checks if the firebase data has been sent as part of loading the app
        /// </summary>
        protected void CheckIntent()
        {
            // Only a launch intent carrying the notification-action flag is handled. Its payload
            // is a JSON list of key-value pairs, which is turned into a dictionary for
            // NotificationHelper.
            if (this.Intent.Extras != null)
            {
                bool fireAction = this.Intent.GetBooleanExtra(NotificationHandlerKeys.fireNotificationAction, false);

                if (fireAction)
                {
                    try
                    {
                        List<SerializableKVP> dataList = JsonConvert.DeserializeObject<List<SerializableKVP>>(this.Intent.GetStringExtra(NotificationHandlerKeys.notificationData));
                        var data = SerializableKVP.ToDictionary(dataList);
                        NotificationHelper.TryHandleNotification(this, data);
                    }
                    catch (Exception e)
                    {
                        // A payload that fails to parse or be handled is written to the console,
                        // so startup carries on.
                        Console.WriteLine(e);
                    }
                }
            }
        }

        /// <summary>
        /// Adds the root fragments in tab order, with chat and classes included only when the
        /// company enables them. The tab icons in OnCreate rely on that same order.
        /// </summary>
        public void SetupViewPager(ViewPager viewPager)
        {
            mRootFragment = new RootFragment();
            RootAppointmentsFragment rootAppointments = new RootAppointmentsFragment();
            RootServicesFragment rootService = new RootServicesFragment();
            RootChatListFragment rootChat = new RootChatListFragment();
            RootClassesFragment rootClass = new RootClassesFragment();


            mPageAdapter = new MainPagerAdapter(SupportFragmentManager);
            mPageAdapter.AddFragment(mRootFragment, "HOME_ROOT");
            mPageAdapter.AddFragment(rootAppointments, "APPOINTMENTS_ROOT");
            mPageAdapter.AddFragment(rootService, "SERVICES_ROOT");
            if (BookItApp.CurrentCompany.HasInAppChat)
                mPageAdapter.AddFragment(rootChat, "CHAT_ROOT");
            if (BookItApp.CurrentCompany.ShowClasses)
                mPageAdapter.AddFragment(rootClass, "CLASSES_ROOT");

            // Setting the offscreen limit to the page count keeps every root fragment alive, so
            // switching tabs preserves each tab's navigation stack. With all five pages the limit
            // is 5.
            viewPager.OffscreenPageLimit = mPageAdapter.mFragmentList.Count;
            viewPager.Adapter = mPageAdapter;
        }

        void TabLayout_TabSelected(object sender, global::Google.Android.Material.Tabs.TabLayout.TabSelectedEventArgs e)
        {
            // Jumps straight to the page without a scroll animation.
            mViewPager.SetCurrentItem(e.Tab.Position, false);
        }

        private void MDrawerList_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            e.View.ShowSelectedView();
            // Looks up the entry by list position and navigates by its Id rather than by its
            // position.
            var menuItem = menuItems[e.Position];
            SetCurrentPage(menuItem.Id, null);
        }

        /// <summary>
        /// NavigationHelper.ChangePage fills the transaction for the given page id and returns the
        /// transaction that is committed here. The drawer closes after every navigation.
        /// </summary>
        public void SetCurrentPage(int position, Bundle bundle)
        {
            AndroidX.Fragment.App.FragmentTransaction pTransaction = this.SupportFragmentManager.BeginTransaction();
            pTransaction = NavigationHelper.ChangePage(position, bundle, pTransaction, this);
            pTransaction.Commit();
            mDrawerLayout.CloseDrawer(mDrawerListHolder);
        }

        /// <summary>
        /// Replaces the content frame with the given fragment and pushes it on the back stack under
        /// the identifier, so Back returns to the previous content.
        /// </summary>
        public void SetCurrentPage(AndroidX.Fragment.App.Fragment fragment, string identifier, Bundle bundle)
        {
            var pTransaction = this.SupportFragmentManager.BeginTransaction();
            pTransaction.Replace(Resource.Id.content_frame, fragment);
            pTransaction.AddToBackStack(identifier);
            pTransaction.Commit();
            mDrawerLayout.CloseDrawer(mDrawerListHolder);
        }

        void Logout()
        {
            // Logs out only after the user confirms the prompt.
            this.AlertPrompt(AppLocalization.Labels.menu_logout, AppLocalization.Messages.usr_logout_prompt, () =>
            {
                AccountHandler.LogoutCurrentAccount(this);
            });
        }

        /// <summary>
        /// After confirmation, logs every saved account out of the server in the background, then
        /// clears stored credentials and returns to a fresh login screen.
        /// </summary>
        void LogoutAllAccounts()
        {
            this.AlertPrompt(AppLocalization.Labels.menu_logout, AppLocalization.Messages.usr_logout_all_generic_prompt, () =>
            {
                var accounts = BookItApp.Auth.GetAllSavedAccounts();
                var progress = StaticHelper.GetLoadingDialog(this);
                var deviceID = StaticPreferences.GetCurrentFirebaseToken(this);
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    foreach (var acc in accounts)
                    {
                        try
                        {
                            // Each saved account gets its own auth object, so the server logout is
                            // sent per account along with this device's Firebase token.
                            LocalAuth auth = new LocalAuth(acc);
                            await new WebHandler().Logout(auth, deviceID);
                            // The chat hub is disconnected only when both the proxy and the
                            // connection exist.
                            if (BookItApp.ChatHubProxy != null && BookItApp.ChatHubConnection != null)
                                await BookItApp.ChatHubProxy.Invoke("Disconnect");
                        }
                        catch (Exception e)
                        {
                            // A failure for one account is logged, and the loop moves on to the
                            // next account.
                            Console.WriteLine(e);
                        }
                    }

                    RunOnUiThread(() =>
                        {
                            // When the app remembers the last user, the main account's credentials
                            // are kept and only the others are deleted.
                            if (StaticPreferences.RemembersLastUser(this))
                            {
                                BookItApp.Auth.DeleteCredentialsExceptMain();
                            }
                            else
                            {
                                BookItApp.Auth.DeleteCredentials();
                            }

                            // Clearing the logged-in flag makes the app treat the next start as
                            // signed out.
                            var prefEdit = PreferenceManager.GetDefaultSharedPreferences(this).Edit();
                            prefEdit.PutBoolean(StaticPreferences.userLoggedKey, false);
                            prefEdit.Commit();
                            progress.Dismiss();

                            Intent startIntent = new Intent(this, typeof(LoginActivity));
                            // ClearTask together with NewTask removes this activity and its stack,
                            // so Back can't return to the home screen after logout.
                            startIntent.SetFlags(ActivityFlags.ClearTop | ActivityFlags.ClearTask | ActivityFlags.NewTask);
                            this.StartActivity(startIntent);
                        });
                });
            });
        }

        public void OpenMenu()
        {
            mDrawerLayout.OpenDrawer(mDrawerListHolder);
        }

        public override void OnBackPressed()
        {
            try
            {
                // An open drawer takes the Back press first. Any exception from closing the drawer
                // or from the base handling is swallowed.
                if (mDrawerLayout.IsDrawerOpen(mDrawerListHolder))
                {
                    mDrawerLayout.CloseDrawer(mDrawerListHolder);
                }
                else
                {
                    base.OnBackPressed();
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Pops one back-stack entry right away when any exist. With an empty stack the click does
        /// nothing.
        /// </summary>
        public void IvMenuLogo_Click(object sender, EventArgs e)
        {
            if (FragmentManager.BackStackEntryCount > 0)
            {
                FragmentManager.PopBackStackImmediate();
            }
        }

        /// <summary>
        /// Replaces a tab's custom view with a new icon that carries the badge count. Home,
        /// bookings and services are fixed at positions 0, 1 and 2.
        /// </summary>
        public void UpdateTabBadge(HomeTabs pTab, long pCount)
        {
            var tabColor = BookItApp.Theme.TabBarTextColor; ;
            switch (pTab)
            {
                case HomeTabs.Home:
                    // The old custom view is disposed and detached before the badged view is set.
                    mTabLayout.GetTabAt(0).CustomView.Dispose();
                    mTabLayout.GetTabAt(0).SetCustomView(null);
                    mTabLayout.GetTabAt(0).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_home, tabColor, pCount, preferredSize: 20));
                    break;
                case HomeTabs.Appointments:
                    mTabLayout.GetTabAt(1).CustomView.Dispose();
                    mTabLayout.GetTabAt(1).SetCustomView(null);
                    mTabLayout.GetTabAt(1).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_bookings, tabColor, pCount, preferredSize: 20));
                    break;
                case HomeTabs.Services:
                    mTabLayout.GetTabAt(2).CustomView.Dispose();
                    mTabLayout.GetTabAt(2).SetCustomView(null);
                    mTabLayout.GetTabAt(2).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_services, tabColor, pCount, preferredSize: 20));
                    break;
                case HomeTabs.Chat:
                    // Chat occupies position 3 only when the company has in-app chat. Without
                    // chat, position 3 can hold the classes tab, so the badge is skipped.
                    if (BookItApp.CurrentCompany.HasInAppChat)
                    {
                        mTabLayout.GetTabAt(3).CustomView.Dispose();
                        mTabLayout.GetTabAt(3).SetCustomView(null);
                        mTabLayout.GetTabAt(3).SetCustomView(StaticHelper.SetTabIconView(this, Resource.Drawable.icon_nav_chat, tabColor, pCount, preferredSize: 20));
                    }
                    break;
            }
        }

        public void LlQuickNavMore_Click(object sender, EventArgs e)
        {
            OpenMenu();
        }

        #region Utilities
        /// <summary>
        /// Exports every stored log entry to a CSV file in the app's external files directory, then
        /// offers to email it as an attachment.
        /// </summary>
        public async void SendLogFile()
        {
            var logItems = await (await LoggingService.NewService()).GetAll();

            try
            {
                var root = new Java.IO.File(GetExternalFilesDir(null), "Logs");
                var file = new Java.IO.File(root, "LogOutputCsv.csv");
                // Any earlier export is deleted, and the writer opens without append mode, so each
                // export starts fresh.
                if (file.Exists())
                {
                    file.Delete();
                }
                Java.IO.FileWriter writer = new Java.IO.FileWriter(file, false);
                writer.Append("Id,Message,StackMessage,DateLogged\n");

                foreach (var item in logItems)
                {
                    // Commas and newlines in the stack message become spaces, so the text doesn't
                    // break the CSV's columns and rows.
                    string stackMsg = string.IsNullOrEmpty(item.StackMessage) ? "" : item.StackMessage.Replace(',', ' ').Replace('\n', ' ');
                    writer.Append(item.Id + "," + item.Message + "," +
                                    stackMsg + "," +
                                    item.DateLogged.ToShortDateString() + " " + item.DateLogged.ToShortTimeString() + "\n");
                }

                writer.Close();

                Intent email = new Intent(Intent.ActionSend);
                email.PutExtra(Intent.ExtraEmail, new string[] { "support@lannenix.com" });
                email.PutExtra(Intent.ExtraSubject, "Lannenix Bookings Log File");
                email.PutExtra(Intent.ExtraText, "Please find attached the log file (CSV)");
                // The file is shared through a FileProvider content URI rather than a raw file
                // path.
                email.PutExtra(Intent.ExtraStream, FileProvider.GetUriForFile(this, "com.selrario.android.BookIt.FileProvider", file));
                email.SetType("text/html");
                StartActivity(email);
            }
            catch (Exception e)
            {
                // A failure while writing or sending the file is logged through MasterLogger.
                MasterLogger.LogMsg("Failed to send log file", e);
            }
        }
        #endregion


        protected override void OnActivityResult(int requestCode, [GeneratedEnum] global::Android.App.Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Handles only a successful result from the home-location picker. The returned JSON
            // holds the picked item, whose Id matches a LocationId in mAvailableStores.
            if (resultCode == Result.Ok && requestCode == RESULT_SELECT_HOME_LOCATION)
            {
                var item = JsonConvert.DeserializeObject<SelectListItem>(data.Extras.GetString("data"));
                mHomeLocation = mAvailableStores.Where(x => x.LocationId == item.Id).First();
                tvHomeLocation.Text = mHomeLocation.LocationName;
                if (mHomeLocation.Address != null)
                {
                    tvHomeAddress1.Text = string.Format("{0}, {1} {2}", mHomeLocation.Address.Address1, mHomeLocation.Address.City,
                        mHomeLocation.Address.ProvinceName);
                    tvHomeAddress2.Text = string.Format("{0}, {1}", mHomeLocation.Address.PostalCode, mHomeLocation.Address.CountryName);
                }
                else
                {
                    // Address lines are cleared when the picked location has no address, so old
                    // text doesn't stay on screen.
                    tvHomeAddress1.Text = "";
                    tvHomeAddress2.Text = "";
                }
                // The in-memory user is updated at once so the rest of the app sees the new home
                // location before the save finishes.
                BookItApp.CurrentUser.HomeLocationId = mHomeLocation.LocationId;
                BookItApp.CurrentUser.HomeLocation = mHomeLocation;

                this.ToastMessage("Home location set to: " + mHomeLocation.LocationName);

                // Persists the change in the background by reloading the user with children,
                // setting the location and saving. Failures are only written to the console.
                ThreadPool.QueueUserWorkItem(async state =>
                {
                    try
                    {
                        var svc = await APPUserService.NewService();
                        var user = await svc.GetWithChildren(BookItApp.CurrentUser.UserId);
                        user.HomeLocationId = mHomeLocation.LocationId;
                        user.HomeLocation = mHomeLocation;
                        await svc.InsertOrUpdateUserData(user, false);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                });
            }
        }

        /// <summary>
        /// Drawer toggle whose opened and closed callbacks have empty bodies and don't call the
        /// base class. It keeps a reference to the owning activity.
        /// </summary>
        class MyActionBarDrawerToggle : ActionBarDrawerToggle
        {
            HomeActivity owner;

            public MyActionBarDrawerToggle(HomeActivity activity, DrawerLayout layout, int openRes, int closeRes) : base(activity, layout, openRes, closeRes)
            {
                owner = activity;
            }

            public override void OnDrawerClosed(Android.Views.View drawerView)
            {
            }

            public override void OnDrawerOpened(Android.Views.View drawerView)
            {
            }

        }
    }
}
