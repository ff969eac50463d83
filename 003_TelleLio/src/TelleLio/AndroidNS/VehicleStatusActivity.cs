/*
 * Shows the status of one repair order, identified by an RO number and an external location, in a
 * form page hosted inside a fragment. OpenActivity passes the RO as a string and the location as a
 * long. OnCreate finishes straight away unless both are present. GetStatus first shows any
 * matching entry from a per-user cache, then downloads fresh data and writes it back into the
 * cached list. It redraws only when the status code or the pending survey link count differs from
 * the cached entry. The page's GoToSurvey callback closes this screen and opens the survey link in
 * an authenticated web view.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.MauiFragments;
using TelleLio.Models.Models;
using BookItCore;
using CustomControls.Android;
using Microsoft.Maui.Controls;
using SharedCore.CustomControls;
using SharedCore.CustomControls.Simplicity;
using SharedCore.Helpers;
using SharedCore.WebServices;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "", MainLauncher = false, Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class VehicleStatusActivity : BaseActivity
    {
        /// <summary>
        /// Set once in OnCreate from the intent extras and passed on to GetStatus.
        /// </summary>
        decimal mRoNumber;
        long mExternalLocationId;

        Android.Widget.ProgressBar pbLoader;

        /// <summary>
        /// Form page hosted by a MauiPageFragment; DisplayStatus reaches it through its Handler,
        /// which exists only after the fragment's view has been created.
        /// </summary>
        SimplicityFormPageCS mPage;

        public static void OpenActivity(Context pCtx, decimal pRO, long pExternalLocationId)
        {
            var intent = new Intent(pCtx, typeof(VehicleStatusActivity));
            // The decimal travels as a string and is read back with decimal.Parse in OnCreate.
            intent.PutExtra("RO", pRO.ToString());
            intent.PutExtra("ExternalLocationId", pExternalLocationId);

            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);
            SetContentView(Resource.Layout.vehicle_status);

            var theme = BookItApp.Theme;

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "";

            var backBtn = FindViewById<ImageView>(Resource.Id.isBack);

            backBtn.Clickable = true;
            backBtn.Enabled = true;

            backBtn.Click += (s, e) => { Finish(); };

            pbLoader = FindViewById<Android.Widget.ProgressBar>(Resource.Id.pbLoader);

            // A missing location extra reads as 0, which fails the check below and closes the
            // activity.
            mExternalLocationId = Intent.GetLongExtra("ExternalLocationId", 0);
            var ar = Intent.GetStringExtra("RO");

            if (mExternalLocationId > 0 && !string.IsNullOrWhiteSpace(ar))
            {
                mPage = new SimplicityFormPageCS();

                // Following a survey link replaces this screen: the activity finishes, and the web
                // view is started from the app's current activity.
                mPage.GoToSurvey = (link) =>
                {
                    Finish();
                    AuthWebviewActivity.OpenActivity(BookItApp.CurrentActivity, AppLocalization.Labels.appt_form, link);
                };



                var simpFrag = new MauiPageFragment(mPage);
                var fragmentTransaction = SupportFragmentManager.BeginTransaction();
                fragmentTransaction.Replace(Resource.Id.fragmentContainer, simpFrag, "VehicleStatus");
                fragmentTransaction.Commit();

                // The fragment commit comes first so that DisplayStatus, posted from the cache, has a
                // page to fill.
                mRoNumber = decimal.Parse(ar);
                // Called with the default pForceDownload of true, so the network request runs even
                // when the cache already holds an entry.
                GetStatus(mRoNumber, mExternalLocationId);
            }
            else
            {
                Finish();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        void GetStatus(decimal pRo, long pExternalLocationId, bool pForceDownload = true)
        {
            // The cache is keyed by "vehicle_status_data" plus the signed-in user's ID and holds a
            // list of status results. An entry matches when any of its JobAdmins has the same RO
            // and location.
            var cached = DataHelper.GetCachedListData<VehicleStatusReturn>("vehicle_status_data", BookItApp.Auth.UserId);
            VehicleStatusReturn foundCache = null;

            if (cached != null && cached.Data != null && cached.Data.Any(r => r.JobAdmins != null && r.JobAdmins.Any(j => j.Ro == pRo && j.LocationId == pExternalLocationId)))
            {
                // If several cached entries match, only the first is shown and compared.
                foundCache = cached.Data.Where(r => r.JobAdmins != null && r.JobAdmins.Any(j => j.Ro == pRo && j.LocationId == pExternalLocationId)).First();
                // Posted: the fragment committed in OnCreate has no page handler until its view is made.
                pbLoader.Post(() => DisplayStatus(foundCache));
            }

            // With non-short-circuit | on two bools the result is the same as ||. Because OnCreate
            // passes true, the download runs whether or not a cache entry was found.
            if (foundCache == null | pForceDownload)
            {
                pbLoader.Visibility = ViewStates.Visible;

                ThreadPool.QueueUserWorkItem(async delegate
                {

                    var comp = await WebHandler.Instance.GetVehicleStatusByRO(BookItApp.Auth, BookItApp.Auth.UserId, pExternalLocationId, pRo);

                    RunOnUiThread(() =>
                    {
                        pbLoader.Visibility = ViewStates.Gone;

                        if (comp != null)
                        {
                            // Success needs at least one item, and only the first item is
                            // displayed and cached as the match.
                            if (comp.Success && comp.Items.Count > 0)
                            {
                                var compFirst = comp.Items.First();

                                //Save update
                                if (cached != null && cached.Data != null)
                                {
                                    // Replaces the matching cached entry in place, or appends when
                                    // none matches, then saves the whole list; with no prior
                                    // cache, the downloaded items alone become the cache.
                                    var foundIndex = cached.Data.FindIndex(r => r.JobAdmins != null && r.JobAdmins.Any(j => j.Ro == pRo && j.LocationId == pExternalLocationId));

                                    if (foundIndex < 0)
                                    {
                                        cached.Data.Add(comp.Items.First());
                                    }
                                    else
                                    {
                                        cached.Data[foundIndex] = comp.Items.First();
                                    }

                                    DataHelper.SaveCachedListData(cached.Data, "vehicle_status_data", BookItApp.Auth.UserId);
                                }
                                else
                                {
                                    DataHelper.SaveCachedListData(comp.Items, "vehicle_status_data", BookItApp.Auth.UserId);
                                }

                                // Redraw rule: a status code differing from the cached one forces
                                // a redraw. If the code matches and the first JobAdmin on both
                                // sides has link lists of equal length, the cached view posted
                                // earlier stays. If either side lacks links, only the status code
                                // is compared.
                                var valChanged = false;
                                //Compare for changes

                                if (foundCache != null)
                                {
                                    if (foundCache.CurrentStatusCode != compFirst.CurrentStatusCode)
                                    {
                                        valChanged = true;
                                    }

                                    //Check links
                                    if (foundCache.JobAdmins != null && compFirst.JobAdmins != null
                                        && foundCache.JobAdmins.Count > 0 && compFirst.JobAdmins.Count > 0
                                        && foundCache.JobAdmins.First().PendingSurveyLinks != null
                                        && compFirst.JobAdmins.First().PendingSurveyLinks != null
                                        && foundCache.JobAdmins.First().PendingSurveyLinks.Count != compFirst.JobAdmins.First().PendingSurveyLinks.Count)
                                    {
                                        valChanged = true;
                                    }
                                }
                                else
                                {
                                    // Nothing was shown from the cache, so the downloaded result
                                    // is always displayed.
                                    valChanged = true;
                                }

                                //Display
                                if (valChanged)
                                {
                                    DisplayStatus(compFirst);
                                }
                            }
                            else
                            {
                                // A failed request shows the server's own message rather than a
                                // fixed text.
                                this.Alert(AppLocalization.Labels.common_requestFailed, comp.Message);
                            }
                        }
                        else
                        {
                            this.Alert(AppLocalization.Labels.common_connectionError, AppLocalization.Messages.common_connectionError_message);
                        }

                    });
                });
            }
        }

        void DisplayStatus(VehicleStatusReturn pItem)
        {
            // The handler is cast to SimplicityViewHandler, and the form is refreshed from a
            // SimplicityFormModel built around the status item.
            var f = (mPage.Handler as SimplicityViewHandler);
            f.RefreshData(new SimplicityFormModel(pItem));
        }
    }
}
