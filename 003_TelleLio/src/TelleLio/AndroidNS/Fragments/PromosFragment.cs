/*
 * Shows a pull-to-refresh list of promos whose first items are read synchronously from DataHelper
 * and bound to a PromosAdapter in OnCreateView. A refresh, or a forced redownload in OnResume,
 * downloads the latest promos and then rebuilds the adapter on the UI thread. Scrolling to the
 * footer pages in more posts on a background thread. DownloadPostResource then fetches missing
 * resource data for each item and writes it back to the adapter and to the cached
 * "latest_promos.txt" list. The paging state is shared with the adapter through mItems,
 * mCurrentPage, mEndOfPosts and mIsLoadingMore, and the adapter must exist before OnViewCreated,
 * OnResume or ScrollChange use it.
 */
using Android.OS;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.Fragment.App;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using BookItCore;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace TelleLio.AndroidNS.fragments
{
    public class PromosFragment : Fragment
    {
        private PromosAdapter mListAdapter;
        private Android.Widget.ListView lsvPromos;
        private Android.Views.ViewGroup mLoadingFooterView;
        private Android.App.Activity mActivity;
        private List<SharedCore.Domain.BIPromo> promos;
        private SwipeRefreshLayout srlRefresh;
        /// <summary>
        /// When true, OnResume downloads fresh promos once and clears the flag, and OnViewCreated
        /// skips the resource download for the list it would replace.
        /// </summary>
        private bool mShouldForceRedownload;


        public PromosFragment()
        {
        }

        public PromosFragment(bool shouldForceRedownload)
        {
            mShouldForceRedownload = shouldForceRedownload;

        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept so that the download callbacks running on background threads can marshal their
            // work back to the UI thread.
            mActivity = this.Activity;
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var v = inflater.Inflate(Resource.Layout.promos_layout, container, false);

            // The cast assumes the host is an AppCompatActivity; any other host throws
            // InvalidCastException here.
            var activity = (AppCompatActivity)this.Activity;
            //Set up theme
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;
            var toolbar = v.FindViewById<Toolbar>(Resource.Id.app_toolbar);
            activity.SetSupportActionBar(toolbar);
            // The toolbar's own title is blanked, so the page name shows only through the themed
            // txtPageTitle view.
            toolbar.Title = "";
            var titleText = v.FindViewById<ThemeTextView>(Resource.Id.txtPageTitle);
            titleText.Type = LabelType.Subtitle;
            titleText.Text = AppLocalization.Labels.menu_promos;
            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, toolbar, false);
            var backButton = v.FindViewById<Android.Widget.ImageView>(Resource.Id.backIcon);
            backButton.Clickable = true;
            backButton.Enabled = true;
            backButton.Click += delegate
            {
                activity.OnBackPressed();
                return;
            };

            lsvPromos = v.FindViewById<Android.Widget.ListView>(Resource.Id.lsvPromos);
            lsvPromos.ScrollChange += new EventHandler<Android.Views.View.ScrollChangeEventArgs>(ScrollChange);

            // The footer is added before the adapter is set and stays hidden until LoadMorePosts
            // shows it. It takes the position just after the last item, which ScrollChange relies
            // on.
            mLoadingFooterView = (Android.Views.ViewGroup)inflater.Inflate(Resource.Layout.layout_loading,null);
            lsvPromos.AddFooterView(mLoadingFooterView);
            mLoadingFooterView.Visibility = Android.Views.ViewStates.Gone;

            promos = DataHelper.GetLatestPromos(BookItApp.Auth);

            srlRefresh = v.FindViewById<SwipeRefreshLayout>(Resource.Id.promos_swipe_refresh_layout);
            // The width is read once here and reused by every refresh made from this view.
            var screenPx = StaticHelper.GetScreenWidthPx();
            srlRefresh.Refresh += async delegate
            {
                await GetLatestPosts(screenPx);
                // The spinner is cleared only after GetLatestPosts returns, so it stays visible
                // until the rebuilt list is bound.
                srlRefresh.Refreshing = false;
            };

            mListAdapter = new PromosAdapter(Activity, this, promos, srlRefresh);
            lsvPromos.Adapter = mListAdapter;

            return v;
        }

        private async Task GetLatestPosts(int screenPx)
        {
            // The UI-thread callback sets this after the adapter is rebuilt, and Wait holds the
            // method until then.
            ManualResetEventSlim mre = new ManualResetEventSlim(initialState: false);

          
			await DataHelper.DownloadLatestPromos(BookItApp.Auth, screenPx);

            mActivity.RunOnUiThread(() =>
            {
                promos = DataHelper.GetLatestPromos(BookItApp.Auth);
                // A new adapter is built instead of updating the old one, so any paging state
                // stored on the old adapter is dropped with it.
                mListAdapter = new PromosAdapter(this.Activity, this, promos, srlRefresh);
				lsvPromos.Adapter = mListAdapter;
				mListAdapter.NotifyDataSetChanged();
                // The bitmap cache is reset to an empty map before the resource download starts
                // for the new list.
                mListAdapter.mResourceBitmaps = new Dictionary<long, List<Android.Graphics.Bitmap>>();
                DownloadPostResource(promos);
                mre.Set();
            });

            mre.Wait();
        }


        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // With a forced redownload pending, OnResume calls DownloadPostResource once the new
            // list arrives, so nothing is downloaded here for the list that would be replaced.
            if (mShouldForceRedownload == false)
            {
                DownloadPostResource(promos);
            }

            // Bundle.GetLong returns 0 when "PostId" is absent, so only a positive id selects a
            // row. For example, PostId 42 at index 3 gives SetSelection(3), and an unknown id
            // gives -1 and leaves the list alone.
            if (Arguments != null)
            {
                var postIdSelected = Arguments.GetLong("PostId");
                if (postIdSelected > 0)
                {
                    var selItemIndex = mListAdapter.mItems.FindIndex(x => x.PostId == postIdSelected);
                    if (selItemIndex > -1)
                        lsvPromos.SetSelection(selItemIndex);

				}
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (mShouldForceRedownload == true)
            {
                // The dialog is dismissed inside the UI callback, after the new list is bound.
                var progress = StaticHelper.GetLoadingDialog(mActivity);
                var screenPx = StaticHelper.GetScreenWidthPx();
                // Because the delegate is async, the pool thread is released at the first await,
                // and the rest continues when the download completes.
                ThreadPool.QueueUserWorkItem(async delegate
                {
                    await DataHelper.DownloadLatestPromos(BookItApp.Auth, screenPx);

                    mActivity.RunOnUiThread(delegate
                    {
                        progress.Dismiss();
                        promos = DataHelper.GetLatestPromos(BookItApp.Auth);
                        mListAdapter = new PromosAdapter(this.Activity, this, promos, srlRefresh);
                        lsvPromos.Adapter = mListAdapter;
                        mListAdapter.NotifyDataSetChanged();
                        mListAdapter.mResourceBitmaps = new Dictionary<long, List<Android.Graphics.Bitmap>>();
                        DownloadPostResource(promos);
                    });
                });

                // The flag is cleared at once, before the download finishes, so a later resume
                // does not start a second download.
                mShouldForceRedownload = false;
            }
        }

        private void ScrollChange(object sender, Android.Views.View.ScrollChangeEventArgs e)
        {
            // Rows 0..Count-1 are items and the footer sits at position Count. With 10 items,
            // LastVisiblePosition == 10 means the footer is on screen, and the Bottom check
            // requires the last child to be fully visible. The mItems.Count check keeps an empty
            // list from paging.
            if (mListAdapter.mItems.Count > 0 && lsvPromos.LastVisiblePosition == mListAdapter.Count && lsvPromos.GetChildAt(lsvPromos.ChildCount - 1).Bottom <= lsvPromos.Height)
            {
                LoadMorePosts();
            }
        }

        private void LoadMorePosts()
        {
            // mEndOfPosts stops paging after an empty page. mIsLoadingMore, set here on the UI
            // thread before the thread starts, allows only one page request at a time.
            if (mListAdapter.mEndOfPosts == false && mListAdapter.mIsLoadingMore == false)
            {
                mLoadingFooterView.Visibility = Android.Views.ViewStates.Visible;
                var screenPx = StaticHelper.GetScreenWidthPx();

                mListAdapter.mIsLoadingMore = true;

                new Thread(new ThreadStart(async delegate
                {
                    // With mCurrentPage 1, this requests page 2. The page number is stored only if
                    // that page returns posts, so an empty or failed page is not counted.
                    var nextPage = mListAdapter.mCurrentPage + 1;
                    var posts = await DataHelper.GetMorePosts(BookItApp.Auth, 4, nextPage, screenPx, 2);
                    if (posts.Count > 0)
                    {
                        // Each post is copied twice: one copy goes into the adapter and the other
                        // goes to the resource download. The download therefore changes only its
                        // own objects and reaches adapter items by PostId.
                        List<BIPromo> downloaded = new List<BIPromo>();
                        List<BIPromo> added = new List<BIPromo>();
                        foreach (var post in posts)
                        {
                            if (mListAdapter.mItems != null)
                            {
                                downloaded.Add(new BIPromo(post));
                                added.Add(new BIPromo(post));
                            }
                        }
                        mActivity.RunOnUiThread(delegate
                        {
                            // The items are appended on the UI thread because the adapter reads
                            // mItems there.
                            mListAdapter.mItems.AddRange(added);
                            mListAdapter.NotifyDataSetChanged();
                        });
                        DownloadPostResource(downloaded);
                        mListAdapter.mCurrentPage = nextPage;
                    }
                    else
                    {
                        // After an empty page, LoadMorePosts does nothing more for this adapter;
                        // only a new adapter from a refresh resets this.
                        mListAdapter.mEndOfPosts = true;
                    }

                    // This runs whether or not posts arrived, so the footer is always hidden
                    // again.
                    mActivity.RunOnUiThread(delegate
                    {
                        mListAdapter.NotifyDataSetChanged();
                        mLoadingFooterView.Visibility = Android.Views.ViewStates.Gone;
                    });

                    // The flag is released from the background thread after the UI updates have
                    // been queued.
                    mListAdapter.mIsLoadingMore = false;

                })).Start();
            }
        }

        private void DownloadPostResource(List<BIPromo> promos)
        {
            // This iterates over a snapshot taken on the caller's thread, because paging can
            // append to the caller's list while this loop awaits.
            var snapshot = promos.ToList();
            new Thread(new ThreadStart(async delegate
            {
                foreach (var promo in snapshot)
                {
                    if (promo.Resources != null)
                    {
                        // Resources are fetched only for promos with at least one entry lacking
                        // FileData. The fetches run one at a time, in list order.
                        if (promo.Resources.Any(x => x.FileData == null))
                        {
                            var screenPx = StaticHelper.GetScreenWidthPx();
                            var r = await DataHelper.GetPostResources(BookItApp.Auth, promo.PostId, screenPx);
                            promo.Resources = r;

                            // Once the fragment is detached, Activity is null, so the fetched
                            // resources stay only on the snapshot object and the adapter is not
                            // updated.
                            if (Activity != null)
                            {
                                Activity.RunOnUiThread(delegate
                                {
                                    if (mListAdapter != null)
                                    {
                                        // The item is looked up by PostId because the adapter may
                                        // have been rebuilt or extended since the snapshot was
                                        // taken. If the post is gone, nothing is updated.
                                        var selItemIndex = mListAdapter.mItems.FindIndex(x => x.PostId == promo.PostId);
                                        if (selItemIndex < 0)
                                            return;
                                        mListAdapter.mItems[selItemIndex].Resources = promo.Resources;
										mListAdapter.NotifyDataSetChanged();

                                        //Update cached data
                                        var cachedData = DataHelper.GetCachedListData<BIPromo>("latest_promos.txt", BookItApp.Auth.UserId);
                                        // The cache file is rewritten only when it already holds
                                        // this post. The matching entry is replaced by the
                                        // adapter's updated item.
                                        if (cachedData != null)
                                        {
                                            var cachedItems = cachedData.Data;
                                            if (cachedItems.Where(x => x.PostId == promo.PostId).FirstOrDefault() != null)
                                            {
                                                var selCachedItemIndex = cachedItems.FindIndex(x => x.PostId == promo.PostId);
                                                cachedItems[selCachedItemIndex] = mListAdapter.mItems[selItemIndex];
                                                DataHelper.SaveCachedListData(cachedItems, "latest_promos.txt", BookItApp.Auth.UserId);
                                            }
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            })).Start();
        }

        public override void OnActivityResult(int requestCode, int resultCode, Android.Content.Intent data)
        {
            // Cancelled or failed results are ignored.
            if (resultCode != (int)Android.App.Result.Ok)
                return;

            if (requestCode == PurchaseMediaActivity.RESULT_PURCHASED)
            {
                var extra = data.Extras.GetString("data");
                // The JSON in the "data" extra is read only for its PostId.
                var item = JsonConvert.DeserializeObject<BIBasePost>(extra);
                try
                {
                    // If the post is not in the list, FindIndex gives -1. Indexing with -1 then
                    // throws ArgumentOutOfRangeException, which the catch below logs, so neither
                    // the list nor the cache changes.
                    var selItemIndex = mListAdapter.mItems.FindIndex(x => x.PostId == item.PostId);
                    mListAdapter.mItems[selItemIndex].IsLocked = false;
                    mListAdapter.mItems[selItemIndex].IsPurchased = true;
					mListAdapter.NotifyDataSetChanged();

                    //Update cached data
                    var cachedData = DataHelper.GetCachedListData<BIPromo>("latest_promos.txt", BookItApp.Auth.UserId);
                    if (cachedData != null)
                    {
                        var cachedItems = cachedData.Data;
                        if (cachedItems.Where(x => x.PostId == item.PostId).FirstOrDefault() != null)
                        {
                            var selCachedItemIndex = cachedItems.FindIndex(x => x.PostId == item.PostId);
                            // The cache entry is replaced with the unlocked, purchased adapter
                            // item, so the change still applies after the list is next read from
                            // DataHelper.
                            cachedItems[selCachedItemIndex] = mListAdapter.mItems[selItemIndex];
                            DataHelper.SaveCachedListData(cachedItems, "latest_promos.txt", BookItApp.Auth.UserId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // This runs after base.OnDestroy and records the promo post type through
            // StaticPreferences for the hosting activity.
            StaticPreferences.SetLastSeenForGallery(Activity, PostTypeEnum.Promo);
        }
    }
}
