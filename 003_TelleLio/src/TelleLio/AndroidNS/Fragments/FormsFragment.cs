/*
 * Lists the signed-in user's forms and opens a form's viewer link when its row is tapped. Each
 * OnResume shows a loading dialog and downloads the forms on a thread-pool thread, and
 * pull-to-refresh runs the same download. DownloadForms rebuilds mForms from the web service
 * result. It then, on the UI thread, swaps in a new FormsAdapter or shows an empty message or an
 * error toast. OnCreateView runs before OnResume, so lsvForms is already set when the download
 * writes into it.
 */
using SharedCore.Domain;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using Android.Views;
using Android.Widget;
using BookItCore;

namespace TelleLio.AndroidNS.fragments
{
    public class FormsFragment : AndroidX.Fragment.App.Fragment
    {

        /// <summary>
        /// Replaced with a new list on each download and handed to a fresh FormsAdapter.
        /// </summary>
        private List<APPFormExt> mForms = new List<APPFormExt>();

        private ListView lsvForms;
        private FormsAdapter mListAdapter;
        private ProgressDialog mProgressDialog;

        private Android.App.Activity mActivity;
        private bool mEndOfPosts;
        private bool isNewDataLoading;
        private int mCurrentPage;

        public FormsFragment()
        {
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        /// <summary>
        /// Runs on every resume, so returning to this screen reloads the forms each time.
        /// </summary>
        public override void OnResume()
        {
            base.OnResume();

            var progress = StaticHelper.GetLoadingDialog(Context);
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                // The worker thread blocks on this event until the UI thread has dismissed the
                // dialog, so the work item ends only after the dismissal.
                ManualResetEventSlim mre = new ManualResetEventSlim(false);
                await DownloadForms();
                mActivity.RunOnUiThread(() =>
                {
                    progress.Dismiss();
                    mre.Set();
                });
                mre.Wait();
            });
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            AppCompatActivity activity = (AppCompatActivity)Activity;

            var theme = BookItApp.Theme;

            View view = inflater.Inflate(Resource.Layout.fragment_forms, container, false);

            lsvForms = view.FindViewById<ListView>(Resource.Id.lsvForms);

            AndroidX.AppCompat.Widget.Toolbar tbToolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);

            //Format Action Bar: Had to do it this way - it was failing to set as action bar.
            activity.SetSupportActionBar(tbToolbar);

            tbToolbar.Title = AppLocalization.Labels.menu_myForms;
            ThemeTextView tvBarText = view.FindViewById<ThemeTextView>(Resource.Id.tvActivityTitle);
            tvBarText.Type = LabelType.Subtitle;
            tvBarText.Text = AppLocalization.Labels.menu_myForms;

            ThemeHelper.SetViewColors(activity,
                            theme.NavBarColor,
                            theme.NavBarTextColor,
                            tbToolbar,
                            false);

            View btnBack = view.FindViewById<ImageView>(Resource.Id.ivMenu);
            btnBack.Clickable = true;
            btnBack.Enabled = true;
            btnBack.Click += delegate {
                activity.OnBackPressed();
            };

            lsvForms.ItemClick += LsvForms_ItemClick;

            var srlRefresh = view.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.srlRefresh);
            // The refresh spinner is stopped only after DownloadForms finishes, whatever its
            // outcome.
            srlRefresh.Refresh += async (a, b) =>
            {
                await DownloadForms();
                srlRefresh.Refreshing = false;
            };

            return view;
        }
        
        private void LsvForms_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The tapped position is resolved through the adapter, and only an APPFormExt entry
            // acts on the tap.
            object cls = mListAdapter.GetItemFromPosition(e.Position);

            if (cls != null && cls is APPFormExt)
            {

                ViewExtensions.ShowSelectedView(e.View, false);

                var classSched = cls as APPFormExt;

                mActivity.ViewUrl(Android.Net.Uri.Parse(classSched.ViewerUrl));
            }
        }
        
        public async Task DownloadForms()
        {
            // A new list is assigned on each call, so forms from an earlier download never mix
            // with the new ones.
            mForms = new List<APPFormExt>();

            // Requests the forms of the signed-in user, passing the shared auth object and its
            // UserId.
            BIFormExtListReturn custRet = await SharedCore.WebServices.WebHandler.Instance.GetCustomerForms(BookItApp.Auth, BookItApp.Auth.UserId, 0);
            // A null result means no response and is reported as a connection error, while Success
            // false shows the service's own message. In both cases the list keeps its previous
            // adapter.
            if (custRet != null)
            {
                if (custRet.Success)
                {
                    // Each returned BIFormExt is wrapped in an APPFormExt for display.
                    foreach (BIFormExt pForm in custRet.Items)
                    {
                        mForms.Add(new APPFormExt(pForm));
                    }

                    mActivity.RunOnUiThread(() =>
                    {
                        ListViewExtensions.HideEmptyMessage(lsvForms);

                        // An empty result shows the no-forms message over the list instead of
                        // leaving it blank.
                        if (mForms.Count == 0)
                        {
                            ListViewExtensions.ShowEmptyMessage(lsvForms, AppLocalization.Messages.user_forms_noFormsYet, false);
                        }
                        else
                        {
                            ListViewExtensions.HideEmptyMessage(lsvForms);
                        }
                        // A new adapter is created on each successful download rather than the old
                        // one being updated.
                        mListAdapter = new FormsAdapter(mActivity, mForms, "");
                        lsvForms.Adapter = mListAdapter;
                        mListAdapter.NotifyDataSetChanged();
                    });
                }
                else
                {
                    mActivity.RunOnUiThread(() =>
                    {
                        mActivity.ToastMessage(custRet.Message, ToastMessageStatus.Error);
                    });
                }
            }
            else
            {
                mActivity.RunOnUiThread(() =>
                {
                    mActivity.ToastMessage(AppLocalization.Labels.common_connectionError, ToastMessageStatus.Error);
                });
            }
        }
        
    }
}
