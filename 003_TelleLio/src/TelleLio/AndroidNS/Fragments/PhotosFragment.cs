/*
 * Shows a scrolling list of photo posts. The list starts from the items DataHelper returns, can be
 * re-downloaded on pull-to-refresh or on first resume when forced, and grows page by page as the
 * user scrolls to the footer. Each batch of items goes to DownloadPostResource. It fetches missing
 * resource data on the thread pool, then patches both the live adapter and the "latest_photos.txt"
 * cache on the UI thread. Every list replacement builds a new PhotosAdapter and clears its bitmap
 * dictionary, so background work always looks posts up again by PostId rather than by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Adapters;
using TelleLio.Models.Models;
using BookItCore;
using TelleLio.AndroidNS.Helpers;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
    public class PhotosFragment : AndroidX.Fragment.App.Fragment
    {
        PhotosAdapter mListAdapter;
        ListView lsvPhotos;
        ViewGroup mLoadingFooterView;
        Activity mActivity;
        /// <summary>
        /// The list the current adapter was built from; it is replaced whenever the whole list is
        /// reloaded.
        /// </summary>
        List<BIPhoto> mItems;
        SwipeRefreshLayout srlRefresh;
        /// <summary>
        /// When true, OnResume downloads fresh data and OnViewCreated skips its own resource
        /// download; OnResume sets it back to false after one use.
        /// </summary>
        bool mShouldForceRedownload;

        public PhotosFragment() { }

        /// <summary>
        /// The fragment manager recreates fragments through the parameterless constructor, so a
        /// recreated instance starts with the flag false.
        /// </summary>
        public PhotosFragment(bool shouldForceRedownload)
        {
            this.mShouldForceRedownload = shouldForceRedownload;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            mActivity = this.Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The base call's return value is ignored; the fragment uses its own inflated layout.
            var view = inflater.Inflate(Resource.Layout.fragment_photos, container, false);

            var act = (AndroidX.AppCompat.App.AppCompatActivity)Activity;
            var theme = BookItApp.Theme;
            var toolbar = view.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbarTop);
            act.SetSupportActionBar(toolbar);
            // The toolbar's own title is blanked because the themed text view below shows the
            // localized title instead.
            toolbar.Title = "";
            var txtTitle = view.FindViewById<ThemeTextView>(Resource.Id.txtTitle);
            txtTitle.Type = LabelType.Subtitle;
            txtTitle.Text = AppLocalization.Labels.menu_photos;
            ThemeHelper.SetViewColors(act, theme.NavBarColor, theme.NavBarTextColor, toolbar);

            var backButton = view.FindViewById<ImageView>(Resource.Id.btnBack);
            backButton.Clickable = true;
            backButton.Enabled = true;
            backButton.Click += delegate
            {
                act.OnBackPressed();
            };

            lsvPhotos = view.FindViewById<ListView>(Resource.Id.lsvPhotos);
            
            // The footer is added before the adapter is assigned, the order older ListView
            // versions require. It stays hidden until a page load starts.
            mLoadingFooterView = (ViewGroup)inflater.Inflate(Resource.Layout.loading_more, null);
            lsvPhotos.AddFooterView(mLoadingFooterView);
            mLoadingFooterView.Visibility = ViewStates.Gone;

            // The first list comes from DataHelper without waiting for a download, so the screen
            // fills immediately.
            mItems = DataHelper.GetLatestPhotos(BookItApp.Auth);
            srlRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefresh);
            // The width is read once here and captured by the refresh handler for later downloads.
            var screenWidth = StaticHelper.GetScreenWidthPx();
            srlRefresh.Refresh += async delegate
            {
                await GetLatestPosts(screenWidth);

                // Runs only after GetLatestPosts has finished, which stops the refresh spinner.
                srlRefresh.Refreshing = false;
            };

            mListAdapter = new PhotosAdapter(mActivity, this, mItems, srlRefresh);
            lsvPhotos.Adapter = mListAdapter;
            lsvPhotos.ScrollChange += ScrollChange;

            return view;
        }

        /// <summary>
        /// Downloads the newest photos, then on the UI thread rebuilds the list and adapter and
        /// starts the resource download. The reset event makes the method wait until that UI-thread
        /// block has run.
        /// </summary>
        async Task GetLatestPosts(int screenPx)
        {
            System.Threading.ManualResetEventSlim mre = new ManualResetEventSlim(false);
            await DataHelper.DownloadLatestPhotos(BookItApp.Auth, screenPx);
            mActivity.RunOnUiThread(() =>
            {
                mItems = DataHelper.GetLatestPhotos(BookItApp.Auth);
                // A new adapter is needed because mItems now refers to a different list than the
                // old adapter holds.
                mListAdapter = new PhotosAdapter(Activity, this, mItems, srlRefresh);
                lsvPhotos.Adapter = mListAdapter;
                mListAdapter.NotifyDataSetChanged();

                // Bitmaps cached for the previous items are dropped so they cannot be shown
                // against the new list.
                mListAdapter.mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
                DownloadPostResource(mItems);
                mre.Set();
            });
            mre.Wait();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // In forced mode OnResume rebuilds the list and starts the resource download itself,
            // so doing it here would repeat the work.
            if (mShouldForceRedownload == false)
            {
                DownloadPostResource(mItems);
            }

            if (Arguments != null)
            {
                // Bundle.GetLong returns 0 when the key is absent, so the check below only scrolls
                // for a real post id. A post missing from the list gives index -1 and is ignored.
                var postIdSelected = Arguments.GetLong("PostId");
                if (postIdSelected > 0)
                {
                    int indexOfPostSelected = mListAdapter.mItems.FindIndex(x => x.PostId == postIdSelected);
                    if(indexOfPostSelected > -1)
                    {
                        lsvPhotos.SetSelection(indexOfPostSelected);
                    }
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            if (mShouldForceRedownload == true)
            {
                // The loading dialog stays on screen until the UI-thread callback below dismisses
                // it.
                var progress = StaticHelper.GetLoadingDialog(mActivity);
                var screenPx = StaticHelper.GetScreenWidthPx();
                ThreadPool.QueueUserWorkItem(async o =>
                {
                    await DataHelper.DownloadLatestPhotos(BookItApp.Auth, screenPx);

                    mActivity.RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        mItems = DataHelper.GetLatestPhotos(BookItApp.Auth);
                        mListAdapter = new PhotosAdapter(mActivity, this, mItems, srlRefresh);
                        lsvPhotos.Adapter = mListAdapter;
                        mListAdapter.NotifyDataSetChanged();

                        mListAdapter.mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
                        DownloadPostResource(mItems);
                    });
                });
                // Cleared at once, not after the download, so a resume that happens while the
                // download is running does not start a second one.
                mShouldForceRedownload = false;
            }
        }

        /// <summary>
        /// The footer view sits at position Count, after the last adapter item. Loading starts only
        /// when that footer is the last visible row and its bottom lies within the list's height,
        /// meaning it is fully on screen.
        /// </summary>
        void ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            if (mListAdapter.mItems.Count > 0 && lsvPhotos.LastVisiblePosition == mListAdapter.Count && lsvPhotos.GetChildAt(lsvPhotos.ChildCount - 1).Bottom <= lsvPhotos.Height)
            {
                LoadMorePosts();
            }
        }

        void LoadMorePosts()
        {
            // mIsLoadingMore stops overlapping loads while scroll events keep arriving.
            // mEndOfPosts stops requests after the server has returned an empty page.
            if (!mListAdapter.mEndOfPosts && !mListAdapter.mIsLoadingMore)
            {
                mLoadingFooterView.Visibility = ViewStates.Visible;

                var screenPx = StaticHelper.GetScreenWidthPx();
                mListAdapter.mIsLoadingMore = true;
                new Thread(new ThreadStart(async delegate
                {
                    // For example, with mCurrentPage at 3, page 4 is requested. The page counter
                    // advances only if that page had posts.
                    int nextPage = mListAdapter.mCurrentPage + 1;
                    List<BIPost> posts = await DataHelper.GetMorePosts(BookItApp.Auth, 1, nextPage, screenPx, 2);
                    List<BIPhoto> newPosts = new List<BIPhoto>();
                    List<BIPhoto> newItems = new List<BIPhoto>();
                    if (posts.Count > 0)
                    {
                        foreach (BIPost post in posts)
                        {
                            // Two separate BIPhoto instances are built per post: one for the
                            // background download list and one for the adapter. mItems is appended
                            // on the UI thread together with the adapter notification.
                            newPosts.Add(new BIPhoto(post));                
                            newItems.Add(new BIPhoto(post));
                        }

                        mListAdapter.mCurrentPage = nextPage;
                    }
                    else
                    {
                        // An empty page marks the end, so later scrolls never request again.
                        mListAdapter.mEndOfPosts = true;
                    }
                    // Adapter items and the footer are views-related state, so they are only
                    // changed on the UI thread.
                    mActivity.RunOnUiThread(() => {
                        mListAdapter.mItems.AddRange(newItems);
                        mListAdapter.NotifyDataSetChanged();
                        mLoadingFooterView.Visibility = ViewStates.Gone;
                        if (newPosts.Count > 0)
                        {
                            DownloadPostResource(newPosts);
                        }
                    });

                    // Cleared on the worker thread right after the UI update is queued, which may
                    // be before that update has actually run.
                    mListAdapter.mIsLoadingMore = false;
                })).Start();
            }
        }

        /// <summary>
        /// The background loop works over a copy of mItems taken now, so a list replacement on the
        /// UI thread cannot change the collection while the loop enumerates it.
        /// </summary>
        void DownloadPostResource(List<BIPhoto> promos)
        {
            var snapshot = mItems.ToList();
            ThreadPool.QueueUserWorkItem(async o =>
            {
                foreach (BIPhoto item in snapshot)
                {
                    if (item.Resources != null)
                    {    
                        // Posts with no resource list are skipped. Posts whose resources all have
                        // FileData are skipped too, so each post is fetched at most once per call.
                        if (item.Resources.Any(x => x.FileData == null))
                        {
                            List<BIPostResource> resources = await DataHelper.GetPostResources(BookItApp.Auth, item.PostId, StaticHelper.GetScreenWidthPx());
                            item.Resources = resources;

                            if (mActivity is Activity)
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    if (mListAdapter != null)
                                    {
                                        // The adapter may have been replaced by a refresh since
                                        // the download began, so the post is looked up again by
                                        // PostId in the current list. FindIndex returns -1 when it
                                        // is gone, and the update is then skipped.
                                        int indexInAdapter = mListAdapter.mItems.FindIndex(x => x.PostId == item.PostId);
                                        if (indexInAdapter < 0)
                                        {
                                            return;
                                        }
                                        mListAdapter.mItems[indexInAdapter].Resources = item.Resources;
                                        mListAdapter.NotifyDataSetChanged();

                                        // The cached copy is updated only when the post already
                                        // exists in the cache. The current adapter item replaces
                                        // the cached entry at its position, so the next launch
                                        // starts with the downloaded resource data.
                                        var cachedPhotoData = DataHelper.GetCachedListData<BIPhoto>("latest_photos.txt", BookItApp.Auth.UserId);
                                        if (cachedPhotoData != null)
                                        {
                                            var cachedPhotos = cachedPhotoData.Data;
                                            if (cachedPhotos.Where(x => x.PostId == item.PostId).FirstOrDefault() != null)
                                            {
                                                var cachedIndex = cachedPhotos.FindIndex(x => x.PostId == item.PostId);
                                                cachedPhotos[cachedIndex] = mListAdapter.mItems[indexInAdapter];
                                                DataHelper.SaveCachedListData<BIPhoto>(cachedPhotos, "latest_photos.txt", BookItApp.Auth.UserId);
                                            }
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            });
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Handles a purchase result: the returned JSON post is matched by PostId, unlocked and
            // marked purchased in the list, and the cache file is updated the same way.
            if (resultCode == (int)Result.Ok)
            {
                if (requestCode == PurchaseMediaActivity.RESULT_PURCHASED)
                {
                    var post = JsonConvert.DeserializeObject<BIBasePost>(data.Extras.GetString("data"));
                    try
                    {
                        // If the post is not in the list, FindIndex returns -1 and the indexer
                        // below throws. The catch block then logs the stack trace and leaves the
                        // list and cache unchanged.
                        var postIndex = mListAdapter.mItems.FindIndex(x => x.PostId == post.PostId);
                        mListAdapter.mItems[postIndex].IsLocked = false;
                        mListAdapter.mItems[postIndex].IsPurchased = true;
                        mListAdapter.NotifyDataSetChanged();

                        //Update Cached Posts
                        var cachedPhotoData = DataHelper.GetCachedListData<BIPhoto>("latest_photos.txt", BookItApp.Auth.UserId);
                        if (cachedPhotoData != null)
                        {
                            var cachedPhotos = cachedPhotoData.Data;
                            if (cachedPhotos.Where(x => x.PostId == post.PostId).FirstOrDefault() != null)
                            {
                                var cachedIndex = cachedPhotos.FindIndex(x => x.PostId == post.PostId);
                                cachedPhotos[cachedIndex] = mListAdapter.mItems[postIndex];
                                DataHelper.SaveCachedListData<BIPhoto>(cachedPhotos, "latest_photos.txt", BookItApp.Auth.UserId);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e.StackTrace);
                    }
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();

            // On destroy, StaticPreferences records the photo post type for the gallery through
            // SetLastSeenForGallery.
            StaticPreferences.SetLastSeenForGallery(mActivity, PostTypeEnum.Photo);
        }
    }
}
