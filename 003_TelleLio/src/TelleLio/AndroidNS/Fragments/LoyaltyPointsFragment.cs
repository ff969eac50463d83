/*
 * Shows a list of loyalty points entries under a themed toolbar with a back arrow. The points and
 * their LoyaltyAdapter are supplied when the fragment is constructed, and OnCreateView binds that
 * adapter to the ListView; the fragment does no loading of its own.
 */
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Graphics;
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
using Google.Android.Material.Tabs;

namespace TelleLio.AndroidNS.Fragments
{
   public class LoyaltyPointsFragment : AndroidX.Fragment.App.Fragment
    {
        List<SharedCore.Domain.APPLoyaltyPoints> mPointsItems;
        ListView lsvPoints;

        LoyaltyAdapter mAdapter;
        private ProgressDialog mProgressDialog;


        public LoyaltyPointsFragment()
        {
        }
        /// <summary>
        /// Builds the adapter only when pPointsItems is not null. With null, or with the
        /// parameterless constructor that Android uses when it recreates fragments, mAdapter stays
        /// null.
        /// </summary>
        public LoyaltyPointsFragment(LoyaltyActivity pCtx, List<SharedCore.Domain.APPLoyaltyPoints> pPointsItems)
        {
            if (pPointsItems != null)
            {
                mPointsItems = pPointsItems;

                mAdapter = new LoyaltyAdapter(pCtx, pPointsItems);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override void OnPause()
        {
            base.OnPause();
        }
        public async override void OnDetach()
        {
            base.OnDetach();

        }

        public override void OnResume()
        {
            base.OnResume();

        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // A direct cast, so the host must be an AppCompatActivity for SetSupportActionBar
            // below.
            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;

            View view = inflater.Inflate(Resource.Layout.fragment_loyaltypoints, container, false);
            lsvPoints = view.FindViewById<ListView>(Resource.Id.fragment_loyaltypoints_lsv);
            // A null adapter leaves the list showing no rows.
            lsvPoints.Adapter = mAdapter;



            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.header_toolbarAsActionbar);

            // The built-in title is blanked so only the custom ThemeTextView title shows.
            activity.SetSupportActionBar(toolbar);
            toolbar.Title = "";

            ThemeTextView tvActBarTitle = view.FindViewById<ThemeTextView>(Resource.Id.header_toolbar_tv_barTitle);
            tvActBarTitle.Type = LabelType.Subtitle;
            tvActBarTitle.Text = BookItCore.AppLocalization.Labels.loyalty_points_header;

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);


            var backArrowActionbar = view.FindViewById<ImageView>(Resource.Id.header_toolbar_iv_back);
            backArrowActionbar.Clickable = true;
            backArrowActionbar.Enabled = true;
            backArrowActionbar.Click += (s, e) =>
            {
                activity.OnBackPressed();
            };
            return view;

        }
    }
}
