/*
 * Shows a history of posts in five tabs, one list per post type, loaded page by page from a web
 * service. Each type's state lives in three dictionaries keyed by the post-type integer: mSources
 * caches the posts, mCurrentPage holds the last page fetched, and mEndOfPost records whether an
 * empty page has come back. TabChanged sets mCurrentSectionType from the selected tab, fetches
 * page 0 the first time a type is seen, and binds a new adapter to that tab's list.
 * Pull-to-refresh replaces a type's cache through Refresh, and scrolling near the end of the photo
 * list appends pages through LoadMoreData. Thumbnails download on a background thread that redraws
 * the list on the UI thread, and tapping or long-pressing a row leads to edit or delete.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Java.Interop;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.WebServices;

namespace TelleLio.AndroidNS.fragments
{
    public class AdminPostHistoryFragment : Fragment
    {
        /// <summary>
        /// Credentials passed to every web service call; set in OnViewCreated before any fetch
        /// runs.
        /// </summary>
        private LocalAuth mAuth;
        private TabHost tabHost;
        private BIUploadDraftService _draftDbService;
        private WebHandler _webService;
        private PostHistoryAdapter adapter;
        /// <summary>
        /// The list behind the bound adapter. TabChanged and LoadMoreData assign it the same list
        /// object held in mSources for the current type, so removing a row here also removes it
        /// from the cache.
        /// </summary>
        private List<BIPost> mAdapterItems;
        /// <summary>
        /// Per-type cache keyed by (int)BIPostTypes. TabChanged treats the presence of a key as
        /// "already requested", so a type is fetched from the server only on its first visit or on
        /// refresh.
        /// </summary>
        private Dictionary<int, List<BIPost>> mSources;
        /// <summary>
        /// Set to true only when LoadMoreData gets an empty page. Refresh and first loads reset it
        /// to false.
        /// </summary>
        public Dictionary<int, bool> mEndOfPost;
        /// <summary>
        /// Index of the last page appended for each type, starting at 0. It must hold an entry for
        /// the current type before LoadMoreData runs, because that method reads it by indexer.
        /// </summary>
        public Dictionary<int, int> mCurrentPage;

        private bool mInitLoadDone;
        /// <summary>
        /// Set while LoadMoreData awaits a page, so scroll events that arrive meanwhile do not
        /// start a second fetch.
        /// </summary>
        private bool isNewDataLoading;

        private int mCurrentSectionType; // Used to identify the post_type

        /// <summary>
        /// Passed to GetPosts as the thumbnail width for every page fetch.
        /// </summary>
        private int thumbnailWidth;

        /// <summary>
        /// One list per tab, declared in the same order as the tabs added in SetupTabs.
        /// </summary>
        private ListView lsvPhotoHistory;
        private ListView lsvVideoHistory;
        private ListView lsvBlogHistory;
        private ListView lsvPromoHistory;
        private ListView lsvPushHistory;

        public AdminPostHistoryFragment()
        { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            var view = inflater.Inflate(Resource.Layout.fragment_admin_history, container, false);

            return view;
        }

        /// <summary>
        /// Creates the per-type dictionaries here, so they exist before OnResume and TabChanged use
        /// them. Activity is cast to HomeActivity, so this fragment only works when hosted by that
        /// activity.
        /// </summary>
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            mAuth = BookItApp.Auth;

            mAdapterItems = new List<BIPost>();
            mSources = new Dictionary<int, List<BIPost>>();
            mCurrentPage = new Dictionary<int, int>();
            mEndOfPost = new Dictionary<int, bool>();
            mCurrentSectionType = (int)BIPostTypes.Photo;

            // Insert the logo image dynamicaly since bounds are being cut off when defined in the axml
            Drawable icon = ContextCompat.GetDrawable(Activity, Resource.Drawable.logo_with_background);
            ImageView ivMenuLogo = view.FindViewById<ImageView>(Resource.Id.ivMenuLogo);
            ivMenuLogo.SetImageDrawable(icon);
            // Logo and quick-nav clicks are handled by the host activity rather than by this
            // fragment.
            ivMenuLogo.Click += ((HomeActivity)Activity).IvMenuLogo_Click;

            LinearLayout llQuickNavMore = view.FindViewById<LinearLayout>(Resource.Id.llQuickNavMore);
            llQuickNavMore.Click += ((HomeActivity)Activity).LlQuickNavMore_Click;
            Activity.FindViewById<TextView>(Resource.Id.tvPageTitle).Text = GetString(Resource.String.page_title_admin_manage_history);

            ProgressDialog pd = StaticHelper.GetLoadingDialog(this.Context);

            _webService = new WebHandler();

            thumbnailWidth = 150;


            pd.Dismiss();

            // Id setup
            lsvPhotoHistory = view.FindViewById<ListView>(Resource.Id.lsvPhotoHistory);
            lsvVideoHistory = view.FindViewById<ListView>(Resource.Id.lsvVideoHistory);
            lsvBlogHistory = view.FindViewById<ListView>(Resource.Id.lsvBlogHistory);
            lsvPromoHistory = view.FindViewById<ListView>(Resource.Id.lsvPromoHistory);
            lsvPushHistory = view.FindViewById<ListView>(Resource.Id.lsvPushHistory);

            lsvPhotoHistory.ItemLongClick += ListViewOnLongClick;
            lsvVideoHistory.ItemLongClick += ListViewOnLongClick;
            lsvBlogHistory.ItemLongClick += ListViewOnLongClick;
            lsvPromoHistory.ItemLongClick += ListViewOnLongClick;
            lsvPushHistory.ItemLongClick += ListViewOnLongClick;

            lsvPhotoHistory.ItemClick += ListViewOnClick;
            lsvVideoHistory.ItemClick += ListViewOnClick;
            lsvBlogHistory.ItemClick += ListViewOnClick;
            lsvPromoHistory.ItemClick += ListViewOnClick;
            lsvPushHistory.ItemClick += ListViewOnClick;

            // Only the photo list gets the scroll listener, so loading further pages applies to
            // that tab alone.
            lsvPhotoHistory.SetOnScrollListener(new LoadMoreSrolling { mLoadMore = LoadMoreData });

            SwipeRefreshLayout srlRefreshPhoto = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshPhotoHistory);
			// Refresh reads mCurrentSectionType, so pulling down reloads whichever type is
			// selected at that moment. The spinner is cleared only after the await finishes.
			srlRefreshPhoto.Refresh += async (a, b) => 
            { 
                await Refresh();
                srlRefreshPhoto.Refreshing = false;
            };

			SwipeRefreshLayout srlRefreshVideo = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshVideoHistory);
			srlRefreshVideo.Refresh += async (a, b) => 
            { 
                await Refresh();
                srlRefreshVideo.Refreshing = false;
            };

			SwipeRefreshLayout srlRefreshBlog = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshBlogHistory);
			srlRefreshBlog.Refresh += async (a, b) => 
            { 
                await Refresh();
                srlRefreshBlog.Refreshing = false;
            };

			SwipeRefreshLayout srlRefreshPromo = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshPromoHistory);
			srlRefreshPromo.Refresh += async (a, b) => 
            { 
                await Refresh();
                srlRefreshPromo.Refreshing = false;
            };

			SwipeRefreshLayout srlRefreshPush = view.FindViewById<SwipeRefreshLayout>(Resource.Id.srlRefreshPushHistory);
			srlRefreshPush.Refresh += async (a, b) => 
            { 
                await Refresh();
                srlRefreshPush.Refreshing = false;
            };

            // SetupTabs must run first because TabChanged reads tabHost.CurrentTab. With tab 0
            // selected, this first call fetches and caches photo page 0 if no entry exists yet.
            SetupTabs();
            TabChanged();
        }

    	/// <summary>
    	/// Fetches page 0 of the current type. The cache of the current type is replaced with the
    	/// fetched page, and the tab is then rebuilt from mSources.
    	/// </summary>
    	public async Task Refresh()
        {


			// The type is kept before the fetch, so a tab change meanwhile does not file the posts
			// under the new tab.
			int type = mCurrentSectionType;
			List<BIPost> photos = await GetData(0);

			// GetData returns an empty list rather than null when the call fails. That empty list
			// passes this check and clears the tab's cache, and the page is reset to 0.
			if (photos != null)
			{
				if (!mSources.ContainsKey(type))
				{
					mSources.Add(type, new List<BIPost>());
				}

				mAdapterItems = photos;
				mSources[type] = photos;
				mEndOfPost[type] = false;
				mCurrentPage[type] = 0;

				// refresh the tab
				TabChanged();
			}           

        }

        /// <summary>
        /// Runs on every resume. While mInitLoadDone is false it reloads photo page 0 and
        /// overwrites the photo cache and paging state.
        /// </summary>
        public async override void OnResume()
        {
            base.OnResume();

            if (!mInitLoadDone)
            {
                mCurrentSectionType = (int)BIPostTypes.Photo;

                // The default display area
                List<BIPost> photos = await GetData(0);

                if (photos != null)
                {
                    mAdapterItems = photos;
                    mSources[(int)BIPostTypes.Photo] = photos;
                    mEndOfPost[(int)BIPostTypes.Photo] = false;
                    mCurrentPage[(int)BIPostTypes.Photo] = 0;

                    // Thumbnails start downloading before TabChanged builds the new adapter. The
                    // background work reads the adapter field only when it posts to the UI thread,
                    // so it notifies whichever adapter is current then.
                    DownloadPostThumbnails(photos);
                    TabChanged();
                }
            }
        }

        /// <summary>
        /// The event position is used as an index into mAdapterItems, which is the list bound to
        /// the visible tab.
        /// </summary>
        private void ListViewOnClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // handle the press
            e.View.ShowSelectedView(false);

            this.EditItem(e.Position);
        }

        private void ListViewOnLongClick(object sender, AdapterView.ItemLongClickEventArgs ea)
        {
            // The dialog's item index maps to this array's order: 0 opens the editor and 1
            // deletes.
            string[] items = new string[] { GetString(Resource.String.calendar_menu_edit), GetString(Resource.String.calendar_menu_delete) };
            var builder = new AlertDialog.Builder(this.Context);
            builder.SetTitle(GetString(Resource.String.manage_post_history_action));
            builder.SetItems(items, async (senderD, itmInd) =>
            {
                switch (itmInd.Which)
                {
                    case 0:
                        this.EditItem(ea.Position);
                        break;
                    case 1:
                        // ea.Position is captured at long-press time, so it is used as the index
                        // even if the list changes before the choice is made.
                        await DeleteItem(ea.Position);
                        break;
                }
            });

            builder.Create().Show();
        }

        /// <summary>
        /// The tabs are added in the order photo, video, blog, promo, push. TabChanged maps
        /// CurrentTab 0 to 4 onto post types in this same order, and the five GetChildAt calls
        /// below need exactly five tabs.
        /// </summary>
        private void SetupTabs()
        {
            // Setup from the resource file does not work for me. Mainly it doesn't keep color changes I made to the global theme styles.
            // Also, it overrode the whole layout relative layout params I set, which then caused the fragment to only show the tabs.

			// Note: The Home Activity is now using the App theme + custom tabs theme
            // All custom Tab Theming must be called on this class before excecuting "tabHost.Setup();"

            tabHost = (TabHost)View.FindViewById(Resource.Id.admin_post_history_tabhost);
            // A TabHost found by id must have Setup called before any tab is added.
            tabHost.Setup();

            string strPhotoTabText = GetString(Resource.String.post_type_photo);
            // The localized tab text is used both as the tab's tag and as its indicator label.
            TabHost.TabSpec photoTabSpec = tabHost.NewTabSpec(strPhotoTabText);
            photoTabSpec.SetContent(Resource.Id.ll_admin_history_photo);
            photoTabSpec.SetIndicator(strPhotoTabText);
            tabHost.AddTab(photoTabSpec);

            string strVideoTabText = GetString(Resource.String.post_type_video);
            TabHost.TabSpec videoTabSpec = tabHost.NewTabSpec(strVideoTabText);
            videoTabSpec.SetContent(Resource.Id.ll_admin_history_video);
            videoTabSpec.SetIndicator(strVideoTabText);
            tabHost.AddTab(videoTabSpec);

            string strBlogTabText = GetString(Resource.String.post_type_blog);
            TabHost.TabSpec blogTabSpec = tabHost.NewTabSpec(strBlogTabText);
            blogTabSpec.SetContent(Resource.Id.ll_admin_history_blog);
            blogTabSpec.SetIndicator(strBlogTabText);
            tabHost.AddTab(blogTabSpec);

            string strPromoTabText = GetString(Resource.String.post_type_promo);
            TabHost.TabSpec promoTabSpec = tabHost.NewTabSpec(strPromoTabText);
            promoTabSpec.SetContent(Resource.Id.ll_admin_history_promo);
            promoTabSpec.SetIndicator(strPromoTabText);
            tabHost.AddTab(promoTabSpec);

            string strPushTabText = GetString(Resource.String.post_type_push);
            TabHost.TabSpec pushTabSpec = tabHost.NewTabSpec(strPushTabText);
            pushTabSpec.SetContent(Resource.Id.ll_admin_history_push);
            pushTabSpec.SetIndicator(strPushTabText);
            tabHost.AddTab(pushTabSpec);

            // These are needed because too smal a screen and the tabtext is nto fully displayed
            float fSize = 10f;
            tabHost.TabWidget.GetChildAt(0).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = fSize;
            tabHost.TabWidget.GetChildAt(1).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = fSize;
            tabHost.TabWidget.GetChildAt(2).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = fSize;
            tabHost.TabWidget.GetChildAt(3).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = fSize;
            tabHost.TabWidget.GetChildAt(4).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = fSize;

            // The handler is attached after all tabs are added, so adding the first tab, which
            // selects it, does not trigger TabChanged.
            tabHost.TabChanged += (sender, ea) =>
            {
                this.TabChanged();
            };
        }

        /// <summary>
        /// Fetches one page of whatever type mCurrentSectionType holds at call time. For example,
        /// GetData(2) on the video tab asks for video page 2. A null or unsuccessful response
        /// yields an empty list; otherwise the service's Posts list is returned as-is.
        /// </summary>
        private async Task<List<BIPost>> GetData(int page)
        {
            List<BIPost> rvalue = new List<BIPost>();

            BIPostReturn posts = await this._webService.GetPosts(mAuth, this.mCurrentSectionType, page, 0, thumbnailWidth);

            if (posts != null && posts.Success)
            {
                rvalue = posts.Posts;
            }

            return rvalue;
        }

        /// <summary>
        /// Appends the next page of the current type. Reaching the end is recorded only when a
        /// fetch comes back empty, and after that, or while a page is loading, further calls
        /// return straight away.
        /// </summary>
        private async void LoadMoreData()
        {
            // The type is captured before the await, so the page is appended to the type that was
            // selected when loading began. After the first load mCurrentPage is 0, so the first
            // scroll fetches page 1. If that page holds 20 posts they are appended and the page
            // becomes 1; the next empty page sets mEndOfPost.
            int type = mCurrentSectionType;
            if (isNewDataLoading || (mEndOfPost.ContainsKey(type) && mEndOfPost[type]))
            {
                // Do nothing if will loaded all data
                return;
            }

            isNewDataLoading = true;
            int nextPage = mCurrentPage[type] + 1;

            List<BIPost> posts = await GetData(nextPage);

            if (posts.Count > 0)
            {
                if (!mSources.ContainsKey(type))
                {
                    mSources[type] = new List<BIPost>();
                }

                List<BIPost> sources = mSources[type];

                foreach (BIPost post in posts)
                {
                    sources.Add(post);
                }

                mCurrentPage[type] = nextPage;
                mSources[type] = sources;
                // mAdapterItems points at the grown cache list before the adapter is told to
                // redraw.
                mAdapterItems = sources;

                isNewDataLoading = false;
                adapter.NotifyDataSetChanged();
            }
            else
            {
                // An empty page marks the end for this type. Later calls return at the guard above
                // until Refresh resets the flag.
                mEndOfPost[type] = true;
                adapter.NotifyDataSetChanged();
                isNewDataLoading = false;
            }
        }

        /// <summary>
        /// Rebuilds the visible tab on every tab change and after refreshes. The method is async
        /// void, so callers continue before a first-visit fetch finishes, and the binding happens
        /// after the await.
        /// </summary>
        private async void TabChanged()
        {
            LinearLayout llPhoto = View.FindViewById<LinearLayout>(Resource.Id.ll_admin_history_photo);
            LinearLayout llVideo = View.FindViewById<LinearLayout>(Resource.Id.ll_admin_history_video);
            LinearLayout llBlog = View.FindViewById<LinearLayout>(Resource.Id.ll_admin_history_blog);
            LinearLayout llPromo = View.FindViewById<LinearLayout>(Resource.Id.ll_admin_history_promo);
            LinearLayout llPush = View.FindViewById<LinearLayout>(Resource.Id.ll_admin_history_push);

            var LinearLayouts = new List<LinearLayout>();

            LinearLayouts.Add(llPhoto);
            LinearLayouts.Add(llVideo);
            LinearLayouts.Add(llBlog);
            LinearLayouts.Add(llPromo);
            LinearLayouts.Add(llPush);

            // CurrentTab is the tab index, 0 to 4, matching the order in which layouts and tabs
            // were added.
            int x = tabHost.CurrentTab;
            var currentLinearLayout = LinearLayouts[x];

            switch (tabHost.CurrentTab)
            {
                case 0:
                    mCurrentSectionType = (int)BIPostTypes.Photo;

                    // Note: If you comment out this next statement, when first going into the screen, only the photo list will show
                    if (!mSources.ContainsKey(mCurrentSectionType))
                    {
                        // Adding the empty list before the await marks the type as requested. A
                        // TabChanged call that arrives during the fetch therefore binds this empty
                        // list instead of fetching again.
                        mSources.Add(mCurrentSectionType, new List<BIPost>());

                        // this fires if you open the screen and click on the photo tab again.
                        List<BIPost> posts = await GetData(0);

                        // The fetched page replaces the placeholder list, and paging for this type
                        // restarts at page 0.
                        mSources[(int)BIPostTypes.Photo] = posts;
                        mEndOfPost[(int)BIPostTypes.Photo] = false;
                        mCurrentPage[(int)BIPostTypes.Photo] = 0;

                        DownloadPostThumbnails(posts);
                    }

                    // These lines will allow the data to show when the List View is shown.
                    mAdapterItems = mSources[(int)BIPostTypes.Photo];
                    // A new adapter is created on every visit, and the field then refers to it.
                    // LoadMoreData, DeleteItem and the thumbnail updates all notify whatever this
                    // field holds.
                    adapter = new PostHistoryAdapter(Activity, mAdapterItems);
                    lsvPhotoHistory.Adapter = adapter;

                    break;
                case 1:
                    mCurrentSectionType = (int)BIPostTypes.Video;

                    if (!mSources.ContainsKey(mCurrentSectionType))
                    {
                        mSources.Add(mCurrentSectionType, new List<BIPost>());

                        List<BIPost> posts = await GetData(0);

                        mSources[(int)BIPostTypes.Video] = posts;
                        mEndOfPost[(int)BIPostTypes.Video] = false;
                        mCurrentPage[(int)BIPostTypes.Video] = 0;

                        DownloadPostThumbnails(posts);
                    }

                    mAdapterItems = mSources[(int)BIPostTypes.Video];
                    adapter = new PostHistoryAdapter(Activity, mAdapterItems);
                    lsvVideoHistory.Adapter = adapter;

                    break;

                case 2:
                    mCurrentSectionType = (int)BIPostTypes.Blog;

                    if (!mSources.ContainsKey(mCurrentSectionType))
                    {
                        mSources.Add(mCurrentSectionType, new List<BIPost>());

                        List<BIPost> posts = await GetData(0);

                        mSources[(int)BIPostTypes.Blog] = posts;
                        mEndOfPost[(int)BIPostTypes.Blog] = false;
                        mCurrentPage[(int)BIPostTypes.Blog] = 0;

                        DownloadPostThumbnails(posts);
                    }

                    mAdapterItems = mSources[(int)BIPostTypes.Blog];
                    adapter = new PostHistoryAdapter(Activity, mAdapterItems);
                    lsvBlogHistory.Adapter = adapter;

                    break;

                case 3:
                    mCurrentSectionType = (int)BIPostTypes.Promo;

                    if (!mSources.ContainsKey(mCurrentSectionType))
                    {
                        mSources.Add(mCurrentSectionType, new List<BIPost>());

                        List<BIPost> posts = await GetData(0);

                        mSources[(int)BIPostTypes.Promo] = posts;
                        mEndOfPost[(int)BIPostTypes.Promo] = false;
                        mCurrentPage[(int)BIPostTypes.Promo] = 0;

                        DownloadPostThumbnails(posts);
                    }

                    mAdapterItems = mSources[(int)BIPostTypes.Promo];
                    adapter = new PostHistoryAdapter(Activity, mAdapterItems);
                    lsvPromoHistory.Adapter = adapter;

                    break;

                case 4:
                    mCurrentSectionType = (int)BIPostTypes.Push;

                    if (!mSources.ContainsKey(mCurrentSectionType))
                    {
                        mSources.Add(mCurrentSectionType, new List<BIPost>());

                        List<BIPost> posts = await GetData(0);

                        mSources[(int)BIPostTypes.Push] = posts;
                        mEndOfPost[(int)BIPostTypes.Push] = false;
                        mCurrentPage[(int)BIPostTypes.Push] = 0;

                        DownloadPostThumbnails(posts);
                    }

                    mAdapterItems = mSources[(int)BIPostTypes.Push];
                    adapter = new PostHistoryAdapter(Activity, mAdapterItems);
                    lsvPushHistory.Adapter = adapter;

                    break;

                default:
                    break;
            }

            // After any of the five cases, this notifies the adapter just built. Only the default
            // case leaves the previous adapter in place.
            adapter.NotifyDataSetChanged();
        }

        /// <summary>
        /// Processes the posts in list order, downloading one thumbnail per post at a time. Each
        /// result is written back into the shared BIPost objects, which the adapter draws from.
        /// </summary>
        private void DownloadPostThumbnails(List<BIPost> posts)
        {
            new System.Threading.Thread(new System.Threading.ThreadStart(async () =>
            {
                foreach (BIPost post in posts)
                {
                    // Posts without resources have nothing to download and are skipped.
                    if (post.Resources == null || post.Resources.Count == 0)
                    {
                        continue;
                    }

                    // Only the first resource of each post is used to request its thumbnail.
                    var resourceReturn = await this._webService.DownloadThumbnail(this.mAuth,
                                post.Resources[0].ResourceTypeId, post.Resources[0].ResourceId, 0);
                    if (resourceReturn.Success && resourceReturn.Resources.Count > 0)
                    {
                        var resource = resourceReturn.Resources[0];
                        // Replaces the post's resource list with the downloaded one. Because the
                        // same BIPost object sits in the cache, the next redraw shows the
                        // thumbnail.
                        post.Resources = resourceReturn.Resources;
                        // When the fragment is detached, Activity is null and the UI update is
                        // skipped, though the download loop keeps going.
                        Activity?.RunOnUiThread(() =>
                        {
                            // Update the resource use for this relevant mItem
                            _ = from p in adapter.posts
                                where p.PostId == post.PostId
                                select post;

                            adapter.NotifyDataSetChanged();
                        });
                    }
                }
            })).Start();
        }


        /// <summary>
        /// The bounds check guards against a stale position. The server call is made first, and the
        /// row is removed locally only after the success dialog's OK is pressed.
        /// </summary>
        private async Task DeleteItem(int pos)
        {
            if (mAdapterItems != null && mAdapterItems.Count > pos)
            {
                BIPost postToDelete = mAdapterItems[pos];

                SvcReturn deleteResult = await this._webService.DeletePost(this.mAuth, postToDelete.PostId);

                if (deleteResult != null && deleteResult.Success)
                {
                    var builder = new AlertDialog.Builder(this.Context);
                    builder.SetTitle("Delete");
                    builder.SetMessage($"Successfully deleted {postToDelete.Title}.");
                    builder.SetPositiveButton("OK", (senderAlert, args) =>
                        {
                            // pos was captured before the dialog, so it still indexes the deleted
                            // post only if the list did not change meanwhile. Removing from
                            // mAdapterItems also removes the post from the mSources cache list.
                            mAdapterItems.RemoveAt(pos);
                            this.adapter.NotifyDataSetChanged();
                        });
                    builder.Show();
                }
                else if (deleteResult != null)
                {
                    // A failed delete shows the server's message and leaves the list unchanged.
                    Toast.MakeText(this.Context, deleteResult.Message, ToastLength.Long).Show();
                }
                else
                {
                    Toast.MakeText(this.Context, "An error occurred.", ToastLength.Long).Show();
                }
            }
        }

        /// <summary>
        /// Passes the post id as a string under the key "postId" and asks the host activity to
        /// switch to page 151, which reads it.
        /// </summary>
        private void EditItem(int pos)
        {
            if (mAdapterItems != null && mAdapterItems.Count > pos)
            {
                BIPost post = mAdapterItems[pos];
                var activity = (HomeActivity)this.Activity;

                Bundle bundle = new Bundle();
                bundle.PutString("postId", post.PostId.ToString());

                activity.SetCurrentPage(151, bundle);
            }
        }

        /// <summary>
        /// Tracks whether the list has been scrolled to or near its end, and loads the next page
        /// through mLoadMore once scrolling stops there. getMoreRows is static, so every instance
        /// of this listener shares it.
        /// </summary>
        public class LoadMoreSrolling : Java.Lang.Object, AbsListView.IOnScrollListener
        {
            /// <summary>
            /// Set by OnScroll when the list nears its end, and consumed once in
            /// OnScrollStateChanged when scrolling goes idle.
            /// </summary>
            public static bool getMoreRows;
            public int firstvisibleitem, visibleitemcount;
            /// <summary>
            /// Must be assigned before scrolling begins, since OnScrollStateChanged calls it
            /// without a null check.
            /// </summary>
            public Action mLoadMore;

            public void OnScroll(AbsListView view, int firstVisibleItem, int visibleItemCount, int totalItemCount)
            {
                firstvisibleitem = firstVisibleItem;
                visibleitemcount = visibleItemCount;

                // Counts as near the end one row early. With 20 rows, first visible 15 and 4
                // visible, 15 + 4 = 19 is at least 19, so the flag is set.
                if (firstVisibleItem + visibleItemCount >= view.Count - 1)
                {
                    getMoreRows = true;
                }
            }

            public void OnScrollStateChanged(AbsListView view, [GeneratedEnum] ScrollState scrollState)
            {
                // Catches the exact bottom even when OnScroll did not set the flag, using the
                // positions it last stored.
                if (firstvisibleitem + visibleitemcount == view.Count)
                { //Bottom of the list
                    getMoreRows = true;
                }
                // Loading waits until scrolling stops, so a fling triggers one load. The flag is
                // cleared first, so further idle events do not repeat the call unless the list is
                // scrolled to the end again.
                if (getMoreRows && scrollState == ScrollState.Idle)
                {
                    getMoreRows = false;
                    mLoadMore();
                }
            }
        }
    }
}
