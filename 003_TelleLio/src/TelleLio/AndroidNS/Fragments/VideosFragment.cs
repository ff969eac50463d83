/*
 * Lists video posts in a ListView backed by VideosAdapter, starting from the cached set returned
 * by DataHelper.GetLatestVideos. Pull-to-refresh, and a forced redownload on the first OnResume,
 * fetch a fresh set, rebuild the adapter and reset its bitmap map. Scrolling to the footer pages
 * in more posts on a worker thread. DownloadPostResource then fills in missing resource file data
 * post by post, pushing it into the adapter and into the cached "latest_videos.txt" list. UI
 * updates from background work go through mActivity.RunOnUiThread, and OnCreate sets mActivity
 * before OnCreateView hands it to the adapter.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Systems;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using static Android.Views.View;
using SharedCore.Helpers;
using AndroidX.Fragment.App;
using SharedCore.Enums;
using SharedCore.Domain;
using Android.Graphics;
using Android.Net;
using Newtonsoft.Json;

namespace TelleLio.AndroidNS.fragments
{
    public class VideosFragment : AndroidX.Fragment.App.Fragment
    {
        #region Global Variables

        // ListView
        ListView lsvVideos;

        /// <summary>
        /// The list of videos to load.
        /// </summary>
        List<BIVideo> mItems;

        /// <summary>
        /// Adapter for the ListView
        /// </summary>
        VideosAdapter mListAdapter;

        /// <summary>
        /// The loading animation to display while a new set of videos is being loaded from the service
        /// </summary>
        ViewGroup mLoadingFooterView;

        /// <summary>
        /// Internal variable for referencing the activity this fragment is using
        /// </summary>
        Activity mActivity;

        /// <summary>
        /// Determines if the offline data should be ignored and reload from the service api
        /// regardless
        /// </summary>
        bool mShouldForceRedownload;

        /// <summary>
        /// Passed into every VideosAdapter built here; the refresh handler clears its Refreshing
        /// flag once GetLatestPosts returns.
        /// </summary>
        AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout srlRefresh;
        #endregion

        #region Constructors

        /// <summary>
        /// Empty constructor is required
        /// </summary>
        public VideosFragment()
        {

        }

        /// <summary>
        /// Creates a new instance of the <see cref="VideosFragment">gallery fragment</see>
        /// </summary>
        /// <param name="shouldForceRedownload">Should this fragment ignore the offline data and reload from the service api</param>
        public VideosFragment(bool shouldForceRedownload)
        {
            // When true, OnViewCreated skips downloading resources for the cached items, and
            // OnResume instead fetches a fresh list once and then clears this flag.
            mShouldForceRedownload = shouldForceRedownload;
        }

        #endregion

        #region Activity Lifecycle Methods

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept for the background callbacks below, which use it for RunOnUiThread and to build
            // adapters.
            mActivity = this.Activity;
        }

        /// <summary>
        /// Registers the view controls, data, action handlers and resources that
        /// are being used by this activity.
        /// </summary>
        /// <param name="savedInstanceState">Bundle</param>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            var ret = inflater.Inflate(Resource.Layout.fragment_videos, container, false);

            // The host must be an AppCompatActivity, since the toolbar is installed as its support
            // action bar; with any other host this cast throws.
            var act = (AndroidX.AppCompat.App.AppCompatActivity)this.Activity;
            var Theme = TelleLioApp.Theme;
            var toolbar = ret.FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.fragment_toolbar);
            act.SetSupportActionBar(toolbar);
            toolbar.Title = "";
            ThemeTextView title = ret.FindViewById<ThemeTextView>(Resource.Id.tv_toolbar_title);
            title.Type = LabelType.Subtitle;
            title.Text = AppLocalization.Labels.menu_videos;
            ThemeHelper.SetViewColors(act, Theme.NavBarColor, Theme.NavBarTextColor, toolbar);
            View back = ret.FindViewById<ImageView>(Resource.Id.back);
            back.Clickable = true;
            back.Enabled = true;
            back.Click += (s, e) => ((Activity)act).OnBackPressed();
            srlRefresh = ret.FindViewById<AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout>(Resource.Id.srl_refresh);
            // Screen width in pixels is read once here and reused by every later pull-to-refresh.
            int screenPx = StaticHelper.GetScreenWidthPx();
            srlRefresh.Refresh += async (a, b) =>
            {
                await GetLatestPosts(screenPx);
                // Runs after GetLatestPosts has rebuilt the adapter, so the spinner stops only
                // once the new list is in place.
                srlRefresh.Refreshing = false;
            };
            lsvVideos = ret.FindViewById<ListView>(Resource.Id.lsv_videos);

            // Initialize the loading footer
            mLoadingFooterView = (ViewGroup)inflater.Inflate(Resource.Layout.list_activity_loading_footer, null);
            // The footer sits after all adapter rows and stays hidden until LoadMorePosts shows
            // it; ScrollChange relies on its position to detect the end of the list.
            lsvVideos.AddFooterView(mLoadingFooterView);
            mLoadingFooterView.Visibility = ViewStates.Gone;

            // The first list comes from DataHelper.GetLatestVideos for the current Auth, with no
            // download in this path.
            mItems = DataHelper.GetLatestVideos(TelleLioApp.Auth);
            mListAdapter = new VideosAdapter(mActivity, this, mItems, srlRefresh);
            lsvVideos.Adapter = mListAdapter;
            lsvVideos.ItemClick += LsvVideos_ItemClick;
            lsvVideos.ScrollChange += ScrollChange;
            return ret;
        }

        async Task GetLatestPosts(int screenPx)
        {
            // Set at the end of the UI-thread block below; the Wait keeps this method from
            // completing until the new adapter is assigned and resource downloads have started.
            System.Threading.ManualResetEventSlim mre = new System.Threading.ManualResetEventSlim(false);
            await DataHelper.DownloadLatestVideos(TelleLioApp.Auth, screenPx);
            mActivity.RunOnUiThread(() =>
            {
                mItems = DataHelper.GetLatestVideos(TelleLioApp.Auth);
                mListAdapter = new VideosAdapter(mActivity, this, mItems, srlRefresh);
                lsvVideos.Adapter = mListAdapter;
                mListAdapter.NotifyDataSetChanged();
                // The new adapter starts with an empty bitmap map keyed by long before
                // DownloadPostResource fetches resources for the new items.
                mListAdapter.mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
                DownloadPostResource(mItems);
                mre.Set();
            });
            mre.Wait();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // Forced instances skip this step, because OnResume downloads a fresh list and starts
            // the resource download itself.
            if (!mShouldForceRedownload)
            {
                DownloadPostResource(mItems);
            }
            if (Arguments != null)
            {
                // GetLong yields 0 when no PostId was passed, so only a positive id selects a row;
                // FindIndex gives -1 when the post is not in the list, and then nothing is
                // scrolled.
                long postIdSelected = Arguments.GetLong("PostId");
                if (postIdSelected > 0)
                {
                    var indx = mListAdapter.mItems.FindIndex(x => x.PostId == postIdSelected);
                    if (indx > -1)
                    {
                        lsvVideos.SetSelection(indx);
                    }
                }
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            if (mShouldForceRedownload)
            {
                // The dialog is dismissed on the UI thread once the download finishes.
                var progress = StaticHelper.GetLoadingDialog(mActivity);
                int screenPx = StaticHelper.GetScreenWidthPx();
                System.Threading.ThreadPool.QueueUserWorkItem(async x =>
                {
                    await DataHelper.DownloadLatestVideos(TelleLioApp.Auth, screenPx);
                    mActivity.RunOnUiThread(() =>
                    {
                        progress.Dismiss();
                        mItems = DataHelper.GetLatestVideos(TelleLioApp.Auth);
                        mListAdapter = new VideosAdapter(mActivity, this, mItems, srlRefresh);
                        lsvVideos.Adapter = mListAdapter;
                        mListAdapter.NotifyDataSetChanged();
                        mListAdapter.mResourceBitmaps = new Dictionary<long, List<Bitmap>>();
                        DownloadPostResource(mItems);
                    });
                });
                // Cleared right after queuing rather than after the download, so a later OnResume
                // never starts another forced download, even while this one is still running.
                this.mShouldForceRedownload = false;
            }
        }

        #endregion

        #region User Interaction Methods

        /// <summary>
        /// Action for when a video in the list is clicked
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">List Item Click Event Args</param>
        void LsvVideos_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            try
            {
                var video = mItems[e.Position];
                Intent intent = new Intent(Intent.ActionView, Android.Net.Uri.Parse(video.VideoUrl));
                intent.SetDataAndType(Android.Net.Uri.Parse(video.VideoUrl), "video/*");
                if (intent.ResolveActivity(mActivity.PackageManager) != null)
                    StartActivity(intent);
                else
                    Toast.MakeText(this.Context, Resource.String.could_not_open_video, ToastLength.Short).Show();
            }
            catch (Exception ex)
            {
                Toast.MakeText(mActivity, Resource.String.could_not_open_video, ToastLength.Short).Show();
                SharedCore.Helper.MasterLogger.LogMsg("Could not Open Video", ex);
            }
        }

        /// <summary>
        /// Checks to see if it needs to load more posts and does so if neccessary
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">list scroll change event args</param>
        void ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            // If we get to the bottom, we should trigger a grab of the next set
            if (mListAdapter.mItems.Count > 0 && lsvVideos.LastVisiblePosition == mListAdapter.Count && ((ViewGroup)lsvVideos).GetChildAt(((ViewGroup)lsvVideos).ChildCount - 1).Bottom <= lsvVideos.Height)
            {
                // Load More Activities
                LoadMorePosts();
            }
        }

        /// <summary>
        /// Loads another page of videos and adds them to the list. 
        /// </summary>
        void LoadMorePosts()
        {
            // Reached from ScrollChange once the footer row is visible: with 10 items the footer
            // sits at position 10, which equals the adapter Count, and its bottom must fit inside
            // the list. mEndOfPosts stops paging after an empty page. mIsLoadingMore is set on the
            // UI thread before the worker starts, so repeated scroll events cannot start a second
            // load.
            if (!mListAdapter.mEndOfPosts
               && !mListAdapter.mIsLoadingMore)
            {
                mLoadingFooterView.Visibility = ViewStates.Visible;
                int screenPx = StaticHelper.GetScreenWidthPx();
                mListAdapter.mIsLoadingMore = true;
                // Kick off the retrieval of the new post
                new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
                {
                    // With mCurrentPage at 3 the request asks for page 4, and mCurrentPage becomes
                    // 4 only if that page returned posts.
                    int nextPage = mListAdapter.mCurrentPage + 1;
                    var posts = await DataHelper.GetMorePosts(TelleLioApp.Auth, (Int32)PostTypeEnum.Video, nextPage, screenPx, 2);
                    if (posts.Count > 0)
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            var vids = new List<BIVideo>();
                            // Whenever I add more posts to the adapter, I need to also create a array off all posts so it can call for the files
                            foreach (var post in posts)
                            {
                                // Each post is wrapped twice: one BIVideo goes into the adapter
                                // and a separate one into vids.
                                vids.Add(new BIVideo(post));
                                mListAdapter.mItems.Add(new BIVideo(post));
                            }
                            mListAdapter.NotifyDataSetChanged();
                            DownloadPostResource(vids);
                        });
                        mListAdapter.mCurrentPage = nextPage;
                    }
                    else
                    {
                        // An empty page marks the end of the list, so later scrolls no longer
                        // request pages.
                        mListAdapter.mEndOfPosts = true;
                    }
                    // Runs for both outcomes, so the footer is hidden whether or not posts
                    // arrived.
                    mActivity.RunOnUiThread(() =>
                    {
                        mListAdapter.NotifyDataSetChanged();
                        mLoadingFooterView.Visibility = ViewStates.Gone;
                    });
                    // Cleared on the worker thread after both UI blocks are queued, which allows
                    // the next page to load.
                    mListAdapter.mIsLoadingMore = false;
                })).Start();
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts a thread that loads the missing resources of the videos
        /// and updates the list and the cached data with them
        /// </summary>
        void DownloadPostResource(List<BIVideo> promos)
        {
            // The loop walks a copy of mItems taken on the calling thread, so a later refresh that
            // replaces mItems does not change what this thread iterates.
            var snapshot = mItems.ToList();
            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                foreach (var item in snapshot)
                {
                    // Only posts that list resources, at least one of them without FileData, are
                    // fetched, one request at a time; posts with null Resources are skipped.
                    if (item.Resources != null)
                    {
                        if (item.Resources.Any(x => x.FileData == null))
                        {
                            var resource = await DataHelper.GetPostResources(TelleLioApp.Auth, item.PostId, StaticHelper.GetScreenWidthPx());
                            item.Resources = resource;
                            if (mActivity != null)
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    if (mListAdapter != null)
                                    {
                                        int index = mListAdapter.mItems.FindIndex(x => x.PostId == item.PostId);
                                        // A refresh may have rebuilt the adapter since the fetch
                                        // started, so the post is looked up again by PostId and
                                        // dropped if it is absent.
                                        if (index < 0) return;
                                        mListAdapter.mItems[index].Resources = item.Resources;
                                        mListAdapter.NotifyDataSetChanged();
                                        // save to data cache
                                        var cache = DataHelper.GetCachedListData<BIVideo>("latest_videos.txt", TelleLioApp.Auth.UserId);
                                        if (cache != null)
                                        {
                                            var ret = cache.Data;
                                            var cx = ret.Where(x => x.PostId == item.PostId).FirstOrDefault();
                                            if (cx != null)
                                            {
                                                // cx being non-null guarantees a valid index here;
                                                // the cache entry is replaced with the adapter's
                                                // item so the cache keeps the downloaded resources.
                                                int cacheIndex = ret.FindIndex(x => x.PostId == item.PostId);
                                                ret[cacheIndex] = mListAdapter.mItems[index];
                                                DataHelper.SaveCachedListData<BIVideo>(ret, "latest_videos.txt", TelleLioApp.Auth.UserId);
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
        #endregion

        #region Events & Handlers

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // -1 is Activity.Result.Ok; any other result, including a cancel, returns without
            // changes.
            if (resultCode != -1)
            {
                // Something went wrong. No action needed -> bail out
                return;
            }
            if (requestCode == PurchaseMediaActivity.RESULT_PURCHASED)
            {
                // The purchased post arrives as JSON in the "data" extra and is matched to list
                // rows by PostId.
                var purchasedItem = JsonConvert.DeserializeObject<BIBasePost>(data.Extras.GetString("data"));
                try
                {
                    // If the post is not in the list, FindIndex gives -1 and the indexer throws;
                    // the catch swallows the exception and nothing is saved.
                    var indx = mListAdapter.mItems.FindIndex(x => x.PostId == purchasedItem.PostId);
                    mListAdapter.mItems[indx].IsLocked = false;
                    mListAdapter.mItems[indx].IsPurchased = true;
                    mListAdapter.NotifyDataSetChanged();
                    // Save to cached data.
                    var cache = DataHelper.GetCachedListData<BIVideo>("latest_videos.txt", TelleLioApp.Auth.UserId);
                    if (cache != null)
                    {
                        // The cached entry for the post is replaced with the adapter's updated
                        // item, so the unlocked, purchased state survives a reload from cache.
                        var ret = cache.Data;
                        var cx = ret.Where(x => x.PostId == purchasedItem.PostId).FirstOrDefault();
                        if (cx != null)
                        {
                            int cacheIndex = ret.FindIndex(x => x.PostId == purchasedItem.PostId);
                            ret[cacheIndex] = mListAdapter.mItems[indx];
                            DataHelper.SaveCachedListData<BIVideo>(ret, "latest_videos.txt", TelleLioApp.Auth.UserId);
                        }
                    }
                }
                catch (Exception e) { Console.WriteLine(e.StackTrace); }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Records the video gallery as last seen when the fragment is destroyed, using the
            // activity captured in OnCreate.
            StaticPreferences.SetLastSeenForGallery(mActivity, PostTypeEnum.Video);
        }
        #endregion
    }
}
