/*
 * Loads the company locations for the signed-in user and shows them in a list, with a loading
 * dialog while the load runs. OnCreate caches the host activity in mActivity. SetData uses that
 * cached activity after its await, because by then the fragment may be detached and Activity may
 * be null. OnCreateView starts SetData, which runs synchronously up to its first await, so the
 * view is returned while the load is still going.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using Java.Lang;
using SharedCore.Domain;
using SharedCore.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using Activity = Android.App.Activity;
using TelleLio.AndroidNS.Helpers;
using Android.App;

namespace TelleLio.AndroidNS.fragments
{
    public class LocationSelectionFragment : Fragment
    {
        public LocationSelectionFragment() { }

        #region Objects

        /// <summary>
        /// Kept because Activity becomes null once the fragment detaches, while the dialog and
        /// adapter still need an activity after the load.
        /// </summary>
        private Activity mActivity;
        /// <summary>
        /// Starts empty and is replaced by the result of DataHelper.GetCompanyLocations.
        /// </summary>
        private List<APPCompanyLocation> mLocations = new List<APPCompanyLocation>();
        /// <summary>
        /// Set by ShowLoading and dismissed by HideLoading, so ShowLoading must run before
        /// HideLoading.
        /// </summary>
        private ProgressDialog mProgressDialog;

        #endregion

        #region Controls

        private ListView lvLocations;

        #endregion

        #region Adapter

        private LocationSelectionAdapter adapter;

        #endregion

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View view = inflater.Inflate(Resource.Layout.fragment_location_select, container, false);
            lvLocations = view.FindViewById<ListView>(Resource.Id.lvLocations);
            lvLocations.ItemClick += LvLocations_ItemClick;
            // SetData is async void, so this call returns at its first await and the inflated view
            // is returned before the locations arrive.
            SetData(view);
            return view;
        }

        private void LvLocations_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
        }

        public override void OnResume()
        {
            base.OnResume();
        }

        public void ShowLoading()
        {
            mProgressDialog = new ProgressDialog(Activity);
            mProgressDialog = StaticHelper.GetLoadingDialog(Activity);
        }

        public void HideLoading()
        {
            mProgressDialog.Dismiss();
        }

        public async void SetData(View thisView)
        {
            Activity.RunOnUiThread(() =>
            {
                ShowLoading();
            });
            mLocations = await DataHelper.GetCompanyLocations(TelleLioApp.Auth);
            // A null Activity means the fragment was detached during the load. The list is not
            // bound, but the dialog is still dismissed through the cached activity if that
            // activity is neither finishing nor destroyed.
            if (Activity == null)
            {
                if (!mActivity.IsFinishing && !mActivity.IsDestroyed)
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();
                    });
                }
                return;
            }
            Activity.RunOnUiThread(() =>
            {
                // Uses the cached activity for the adapter, since it is the same activity that was
                // present when the fragment was created.
                adapter = new LocationSelectionAdapter(mActivity, mLocations);
                lvLocations.Adapter = adapter;
                HideLoading();
            });
        }
    }
}
