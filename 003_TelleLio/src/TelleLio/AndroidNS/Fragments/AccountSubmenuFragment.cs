/*
 * Shows the account submenu: a themed toolbar with a back arrow, the current user's name and
 * photo, and two tappable rows that lead to the profile editor and to preferences. OnCreate stores
 * the host activity in mActivity, OnCreateView builds and binds the views, and the click handlers
 * GoToProfile and GoToPreference use mActivity to navigate. When the host is a HomeActivity,
 * navigation goes through its SetCurrentPage. Any other host must be an AppCompatActivity; there
 * the target fragment replaces base_content with a named back-stack entry, so the back button
 * returns here.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using AndroidX.Collection;
using AndroidX.Fragment.App;
using AndroidX.AppCompat.Widget;
using Android.OS;
using AndroidX.Core.Content.Res;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using AndroidX.AppCompat.App;
using Google.Android.Material.Tabs;

namespace TelleLio.AndroidNS.fragments
{
    public class AccountSubmenuFragment : AndroidX.Fragment.App.Fragment
    {
        /// <summary>
        /// Host activity captured in OnCreate; the click handlers depend on it, so they only work
        /// after OnCreate has run.
        /// </summary>
        Activity mActivity;
        private RelativeLayout llProfileItem;
        private ImageView ivProfileImage;
        private ThemeTextView tvProfileTitle;
        private RelativeLayout rlPreferenceItem;
        private ThemeTextView tvPreferences;

        public AccountSubmenuFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.fragment_account_submenu, container, false);

            // A direct cast, so a host that is not an AppCompatActivity throws
            // InvalidCastException here.
            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;


            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.header_toolbarAsActionbar);

            // Installs the layout's toolbar as the action bar and blanks its built-in title, so
            // only the custom title TextView below shows text.
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            ThemeTextView tvActBarTitle = view.FindViewById<ThemeTextView>(Resource.Id.header_toolbar_tv_barTitle);
            tvActBarTitle.Type = LabelType.Subtitle;
            tvActBarTitle.Text = BookItCore.AppLocalization.Labels.menu_account;

            var backArrowActionbar = view.FindViewById<ImageView>(Resource.Id.header_toolbar_iv_back);
            backArrowActionbar.Clickable = true;
            backArrowActionbar.Enabled = true;
            // The back arrow behaves like the system back key, which also pops any back-stack
            // entry added by the handlers below.
            backArrowActionbar.Click += (s, e) =>
            {
                mActivity.OnBackPressed();
            };

            // Colours the toolbar background and its direct TextView and ImageView children with
            // the nav bar colours. Because the view is a Toolbar, SetViewColors also recurses into
            // RelativeLayout children even though false is passed.
            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);
            llProfileItem = view.FindViewById<RelativeLayout>(Resource.Id.fragment_account_submenu_rl_account_profile);
            ivProfileImage = view.FindViewById<ImageView>(Resource.Id.fragment_account_submenu_iv_account_submenu_profile);
            tvProfileTitle = view.FindViewById<ThemeTextView>(Resource.Id.fragment_account_submenu_tv_account_submenu_profile);
            rlPreferenceItem = view.FindViewById<RelativeLayout>(Resource.Id.fragment_account_submenu_rl_account_preferences);
            tvPreferences = view.FindViewById<ThemeTextView>(Resource.Id.fragment_account_submenu_tv_account_preferences);

            tvProfileTitle.Type = LabelType.SubtitleText;
            tvPreferences.Type = LabelType.SubtitleText;

            // C# concatenation treats a null part as empty, so a user with only a first name shows
            // as that name followed by a space.
            tvProfileTitle.Text = BookItApp.CurrentUser.FirstName + " " + BookItApp.CurrentUser.LastName;
            tvPreferences.Text = BookItCore.AppLocalization.Labels.menu_preferences;

            llProfileItem.Clickable = true;
            llProfileItem.Click += GoToProfile;
            rlPreferenceItem.Clickable = true;
            rlPreferenceItem.Click += GoToPreference;


            // Without a photo, the ImageView keeps whatever image the layout gives it.
            if (BookItApp.CurrentUser.Photo != null)
            {
                // This is the only way to change the size of image
                BitmapFactory.Options o = new BitmapFactory.Options();
                // The 50 target is written into the options and passed to
                // StaticHelper.CalculateInSampleSize, whose result becomes the decode sample size.
                // The decode reads the whole Photo byte array from offset 0.
                int imageSize = 50;
                o.OutHeight = imageSize;
                o.OutWidth = imageSize;
                o.InSampleSize = StaticHelper.CalculateInSampleSize(o, imageSize, imageSize);
                using (Bitmap bitmap = BitmapFactory.DecodeByteArray(BookItApp.CurrentUser.Photo, 0, BookItApp.CurrentUser.Photo.Length, o))
                {
                    ivProfileImage.SetImageBitmap(bitmap);

                }

            }

            return view;
        }

        void GoToProfile(object sender, EventArgs e)
        {
            // HomeActivity does its own page switching, so the profile page is opened by page
            // number instead of through a fragment transaction.
            if (mActivity is HomeActivity)
            {
                (mActivity as HomeActivity).SetCurrentPage((int)MobilePages.EditUserAccount, null);
            }
            else
            {
                // Replace and AddToBackStack are queued before Commit, so the "profileedit" entry
                // lets back return to this submenu.
                AndroidX.Fragment.App.FragmentTransaction transaction = (mActivity as AppCompatActivity).SupportFragmentManager.BeginTransaction();
                ProfileFragment frag = new ProfileFragment();
                transaction.Replace(Resource.Id.base_content, frag);
                transaction.AddToBackStack("profileedit");
                transaction.Commit();
            }
        }
        void GoToPreference(object sender, EventArgs e)
        {
            // Same two-way navigation as GoToProfile, using the preferences page constant and a
            // "preferences" back-stack entry.
            if (mActivity is HomeActivity)
            {
                (mActivity as HomeActivity).SetCurrentPage(NavigationHelper.PAGE_PREFERENCES, null);
            }
            else
            {
                AndroidX.Fragment.App.FragmentTransaction transaction = (mActivity as AppCompatActivity).SupportFragmentManager.BeginTransaction();
                PreferencesFragment frag = new PreferencesFragment();
                transaction.Replace(Resource.Id.base_content, frag);
                transaction.AddToBackStack("preferences");
                transaction.Commit();
            }
        }
    }
}
