/*
 * Shows a list of blog posts with pull-to-refresh, a loading footer for further pages and a
 * purchase gate for locked posts. The list is first filled from DataHelper.GetLatestBlogs. A
 * refresh, or a forced download on resume, downloads again and rebuilds the adapter, while
 * scrolling onto the footer appends the next page from a background thread. Each list change is
 * followed by DownloadPostResource, which fetches missing images per post. Picking an open post
 * replaces this fragment with BlogInfoFragment, while a locked one leads to the purchase screen,
 * whose result unlocks the row in OnActivityResult.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using BookItCore;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using AppCompatActivity = AndroidX.AppCompat.App.AppCompatActivity;
using Fragment = AndroidX.Fragment.App.Fragment;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;
using AlertDialog = Android.App.AlertDialog;

namespace TelleLio.AndroidNS.fragments
{
    public class BlogFragment : Fragment
    {
        /// <summary>
        /// Posts as last loaded from DataHelper.GetLatestBlogs; paging appends only to
        /// mListAdapter.mItems, so the adapter can hold more rows than this list.
        /// </summary>
        private List<BIBlog> blogPosts;
        private BlogsAdapter mListAdapter;
        private ListView lsvBlogs;
        /// <summary>
        /// Footer row with a loading indicator, made visible only while LoadMorePosts is fetching a
        /// page.
        /// </summary>
        private ViewGroup mLoadingFooterView;
        /// <summary>
        /// Activity kept from OnCreate so background threads can post work to the UI thread through
        /// it.
        /// </summary>
        private Activity mActivity;
        /// <summary>
        /// Set once the PostId argument has been handled, so coming back to this same instance from
        /// the back stack does not open that post again.
        /// </summary>
        private bool mCheckedArguments;
        /// <summary>
        /// When true, the next OnResume downloads the posts again and then clears the flag.
        /// </summary>
        private bool mShouldForceRedownload;

        public BlogFragment()
        {
        }

        public BlogFragment(bool shouldForceRedownload)
        {
            this.mShouldForceRedownload = shouldForceRedownload;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.page_blog, container, false);
            AppCompatActivity activity = (AppCompatActivity)Activity;
            ThemeHelper.ThemeSetting theme = BookItApp.Theme;

            Toolbar navToolbar = view.FindViewById<Toolbar>(Resource.Id.mtoolbar);
            activity.SetSupportActionBar(navToolbar);
            navToolbar.Title = "";

            ThemeTextView tvNavTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvToolbarTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = AppLocalization.Labels.menu_blogs;

            ThemeHelper.SetViewColors(activity, theme.NavBarColor, theme.NavBarTextColor, navToolbar);

            View ibBack = view.FindViewById<ImageView>(Resource.Id.ibBack);
            ibBack.Clickable = true;
            ibBack.Enabled = true;
            ibBack.Click += (s, e) => activity.OnBackPressed();

            lsvBlogs = view.FindViewById<ListView>(Resource.Id.posts_list_view);
            // Inflated without a parent and added before the adapter is assigned, which older
            // ListView versions require; hidden until a page load starts.
            mLoadingFooterView = (ViewGroup)inflater.Inflate(Resource.Layout.loading_footer, (ViewGroup)null);
            lsvBlogs.AddFooterView(mLoadingFooterView);
            ((View)mLoadingFooterView).Visibility = ViewStates.Gone;

            blogPosts = new List<BIBlog>();
            // DownloadLatestBlogs is called only on refresh or a forced resume, so this first fill
            // uses whatever GetLatestBlogs returns without downloading.
            blogPosts = DataHelper.GetLatestBlogs(BookItApp.Auth);
            mListAdapter = new BlogsAdapter(mActivity, this, blogPosts);
            lsvBlogs.Adapter = (IListAdapter)mListAdapter;
            lsvBlogs.ItemClick += LsvBlogs_ItemClick;
            lsvBlogs.ScrollChange += ScrollChange;

            SwipeRefreshLayout srlRefresh = view.FindViewById<SwipeRefreshLayout>(Resource.Id.message_swipe_refresh_layout);
            // The screen width is read once here and passed to every refresh download.
            int screenPx = StaticHelper.GetScreenWidthPx();

            // The spinner is cleared only after GetLatestPosts has returned, which includes its UI
            // update.
            srlRefresh.Refresh += async (a, b) =>
            {
                await GetLatestPosts(screenPx);
                srlRefresh.Refreshing = false;
            };

            return view;
        }

        /// <summary>
        /// Downloads the latest posts, then on the UI thread reloads the list, swaps in an adapter
        /// built on it and starts image fetching. The reset event blocks until that UI work has
        /// called Set, so the method returns only after the new list is in place.
        /// </summary>
        private async Task GetLatestPosts(int screenPx)
        {
            ManualResetEventSlim mre = new ManualResetEventSlim();
            await DataHelper.DownloadLatestBlogs(BookItApp.Auth, screenPx);

            mActivity.RunOnUiThread(() =>
            {
                blogPosts = DataHelper.GetLatestBlogs(BookItApp.Auth);
                // A new adapter replaces the old one, so paging fields such as mCurrentPage and
                // mEndOfPosts start over from the new instance's values.
                mListAdapter = new BlogsAdapter(mActivity, this, blogPosts);
                lsvBlogs.Adapter = mListAdapter;
                mListAdapter.NotifyDataSetChanged();
                DownloadPostResource(blogPosts);

                mre.Set();
            });

            mre.Wait();
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            // Runs at most once per instance. Bundle.GetLong gives 0 for a missing PostId, which
            // the check below treats as no selection.
            if (Arguments != null && !mCheckedArguments)
            {
                var postIdSelected = Arguments.GetLong("PostId");

                if (postIdSelected > 0)
                {
                    BIBlog blog = blogPosts.Where(x => x.PostId == postIdSelected).FirstOrDefault();

                    if (blog != null)
                    {
                        // A locked post, even a purchased one, is only scrolled into view here; an
                        // unlocked post is opened directly.
                        if (blog.IsLocked)
                        {
                            int position = mListAdapter.mItems.FindIndex(x => x.PostId == postIdSelected);

                            if (position > -1)
                            {
                                lsvBlogs.SetSelection(position);
                            }
                        }
                        else
                        {
                            SelectItem(blog);
                        }
                    }
                }

                mCheckedArguments = true;
            }
        }

        public override void OnResume()
        {
            base.OnResume();

            // Set by the bool constructor; the flag is cleared right after the work is queued, so
            // later resumes keep the loaded list.
            if (mShouldForceRedownload)
            {
                var progress = StaticHelper.GetLoadingDialog(mActivity);
                var screenPx = StaticHelper.GetScreenWidthPx();

                // The download runs on a pool thread; the adapter swap, dialog dismissal and image
                // fetch are posted back to the UI thread.
                ThreadPool.QueueUserWorkItem(async state =>
                {

                    {
                        await DataHelper.DownloadLatestBlogs(BookItApp.Auth, screenPx);
                        mActivity.RunOnUiThread(() =>
                        {
                            progress.Dismiss();

                            blogPosts = DataHelper.GetLatestBlogs(BookItApp.Auth);
                            mListAdapter = new BlogsAdapter(mActivity, this, blogPosts);
                            lsvBlogs.Adapter = mListAdapter;
                            mListAdapter.NotifyDataSetChanged();
                            DownloadPostResource(blogPosts);
                        });
                    }
                });

                mShouldForceRedownload = false;
            }
        }

        private void ScrollChange(object sender, View.ScrollChangeEventArgs e)
        {
            // Loads more when the list has items, the last visible position equals the adapter's
            // Count and that last child's bottom lies within the list. With no header, the footer
            // follows Count rows numbered from 0, so with 20 items the footer is position 20.
            if (mListAdapter.mItems.Count > 0 && lsvBlogs.LastVisiblePosition == mListAdapter.Count && ((ViewGroup)lsvBlogs).GetChildAt(((ViewGroup)lsvBlogs).ChildCount - 1).Bottom <= ((View)lsvBlogs).Height)
            {
                LoadMorePosts();
            }
        }

        private void LoadMorePosts()
        {
            // mEndOfPosts stops paging after an empty page; mIsLoadingMore, set before the thread
            // starts, keeps repeated scroll events from starting overlapping loads.
            if (!mListAdapter.mEndOfPosts && !mListAdapter.mIsLoadingMore)
            {
                ((View)mLoadingFooterView).Visibility = ViewStates.Visible;
                int screenPx = StaticHelper.GetScreenWidthPx();
                mListAdapter.mIsLoadingMore = true;

                new Thread(async () =>
                {
                    // Example: with mCurrentPage 3 this asks for page 4 and, if posts come back,
                    // stores 4; an empty result sets mEndOfPosts instead, so later scrolls do
                    // nothing.
                    int nextPage = mListAdapter.mCurrentPage + 1;
                    List<BIPost> morePosts = await DataHelper.GetMorePosts(BookItApp.Auth, 2, nextPage, screenPx, 2);

                    if (morePosts.Count > 0)
                    {
                        List<BIBlog> morePostDue = new List<BIBlog>();

                        foreach (var post in morePosts)
                        {
                            morePostDue.Add(new BIBlog(post));
                        }

                        // DownloadPostResource looks adapter rows up by PostId rather than by
                        // reference, as the rows appended below are separate BIBlog instances
                        // built from the same posts.
                        DownloadPostResource(morePostDue);
                        mListAdapter.mCurrentPage = nextPage;
                    }
                    else
                    {
                        mListAdapter.mEndOfPosts = true;
                    }

                    // Rows are appended on the UI thread because the adapter list backs the
                    // visible ListView; the footer is hidden again in the same step.
                    mActivity.RunOnUiThread(() =>
                    {
                        foreach (var post in morePosts)
                        {
                            mListAdapter.mItems.Add(new BIBlog(post));
                        }
                        mListAdapter.NotifyDataSetChanged();
                        ((View)mLoadingFooterView).Visibility = ViewStates.Gone;
                    });

                    mListAdapter.mIsLoadingMore = false;
                }).Start();
            }
        }

        private void LsvBlogs_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // Indexes the adapter's list with the row position; the footer row lies past its end.
            if (e.Position < mListAdapter.mItems.Count)
            {
                SelectItem(mListAdapter.mItems[e.Position]);
            }
        }

        /// <summary>
        /// Opens a post in the detail screen, or, for a post that is locked and not purchased,
        /// offers it for purchase instead.
        /// </summary>
        private void SelectItem(BIBlog pPost)
        {
            if (pPost.IsLocked && !pPost.IsPurchased)
            {
                var pAlert = new AlertDialog.Builder(mActivity).Create();
                pAlert.SetTitle(AppLocalization.Messages.post_availableForPurchase);
                // The message template receives the lock price formatted as currency.
                pAlert.SetMessage(string.Format(AppLocalization.Messages.post_purchase_oneTimePrice, StringFormatHelper.GetCurrency((decimal)pPost.LockPrice)));
                pAlert.SetButton(AppLocalization.Labels.common_purchase, (c, ev) =>
                {
                    // Starts the purchase screen with RESULT_PURCHASED as request code;
                    // OnActivityResult matches that code to unlock the row.
                    PurchaseMediaActivity.OpenActivityForResult(mActivity, this, PurchaseMediaActivity.RESULT_PURCHASED, pPost, pPost.BlogTitle, pPost.LockDescription);
                });

                pAlert.SetButton2(AppLocalization.Labels.common_cancelBtn, (c, ev) => { });
                pAlert.Show();

                return;
            }

            Bundle arguments = new Bundle();

            // Images go to the "currentBlogPhotos" cache before being stripped below, so
            // BlogInfoFragment can restore their data from there; swapping the two steps would
            // cache empty data.
            if (pPost.Resources != null)
            {
                DataHelper.SaveCachedListData<BIPostResource>(pPost.Resources, "currentBlogPhotos", BookItApp.Auth.UserId);
            }

            // Clears the base64 data so the serialized argument leaves it out; these are the
            // adapter's own resource objects, so the row's copies are cleared as well.
            if (pPost.Resources != null)
            {
                foreach (var resource in pPost.Resources)
                {
                    resource.FileDataB64 = "";
                }
            }

            arguments.PutString("blogInfo", JsonConvert.SerializeObject(pPost));

            // The blog detail screen reads the "blogInfo" argument; it replaces this list in whichever
            // container holds it (Home's or the post list screen's).
            FragmentManager.BeginTransaction().Replace(((View)View.Parent).Id, new BlogInfoFragment { Arguments = arguments }).AddToBackStack("blogInfo").Commit();
        }

        /// <summary>
        /// Fetches images for every post that has a resource without file data, updates the adapter
        /// row and writes the post back to the "latest_blogs.txt" cache. It walks a snapshot of
        /// the list passed in.
        /// </summary>
        private void DownloadPostResource(List<BIBlog> promos)
        {
            new Thread(async () =>
            {
                // Works on a copy so the loop is not affected if the caller's list changes while
                // downloads are awaited.
                var missingFile = promos.ToList();

                foreach (var item in missingFile)
                {
                    if (item.Resources != null)
                    {
                        // Only posts with at least one resource lacking FileData are fetched, one
                        // post after another.
                        if (item.Resources.Any(x => x.FileData == null))
                        {
                            var resource = await DataHelper.GetPostResources(BookItApp.Auth, item.PostId, StaticHelper.GetScreenWidthPx());
                            item.Resources = resource;

                            // The null checks cover the fragment having no activity or adapter by
                            // the time a download finishes.
                            if (mActivity != null)
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    if (mListAdapter != null)
                                    {
                                        var index = mListAdapter.mItems.FindIndex(x => x.PostId == item.PostId);
                                        // FindIndex returns -1 when the post is no longer in the
                                        // adapter, and then the post is skipped.
                                        if (index < 0)
                                        {
                                            return;
                                        }
                                        mListAdapter.mItems[index].Resources = item.Resources;
                                        mListAdapter.NotifyDataSetChanged();

                                        // Only an entry already present in the cache is replaced,
                                        // with the adapter's updated row.
                                        var blogCache = DataHelper.GetCachedListData<BIBlog>("latest_blogs.txt", BookItApp.Auth.UserId);

                                        if (blogCache != null)
                                        {
                                            var allBlogs = blogCache.Data;
                                            var blogUpdate = allBlogs.Where(x => x.PostId == item.PostId).FirstOrDefault();

                                            if (blogUpdate != null)
                                            {
                                                var update = allBlogs.FindIndex(x => x.PostId == item.PostId);
                                                allBlogs[update] = mListAdapter.mItems[index];

                                                DataHelper.SaveCachedListData<BIBlog>(allBlogs, "latest_blogs.txt", BookItApp.Auth.UserId);
                                            }
                                        }
                                    }
                                });
                            }
                        }
                    }
                }
            }).Start();
        }

        /// <summary>
        /// Acts only on OK results carrying the purchase request code; the bought post arrives as
        /// JSON in the "data" extra.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            if (resultCode != (int)Result.Ok)
            {
                return;
            }

            if (requestCode == PurchaseMediaActivity.RESULT_PURCHASED)
            {
                BIBasePost bIBasePost = JsonConvert.DeserializeObject<BIBasePost>(data.Extras.GetString("data"));

                try
                {
                    // If the post is not in the adapter, FindIndex gives -1 and the indexer
                    // throws, which the catch below logs; the cache then stays unchanged.
                    var position = mListAdapter.mItems.FindIndex(x => x.PostId == bIBasePost.PostId);

                    mListAdapter.mItems[position].IsLocked = false;
                    mListAdapter.mItems[position].IsPurchased = true;
                    mListAdapter.NotifyDataSetChanged();

                    // Writes the unlocked row back so the cached copy also shows the post as
                    // purchased.
                    var blogCache = DataHelper.GetCachedListData<BIBlog>("latest_blogs.txt", BookItApp.Auth.UserId);

                    if (blogCache != null)
                    {
                        var allBlogs = blogCache.Data;
                        var bpost = allBlogs.Where(x => x.PostId == bIBasePost.PostId).FirstOrDefault();

                        if (bpost != null)
                        {
                            var index = allBlogs.FindIndex(x => x.PostId == bIBasePost.PostId);
                            allBlogs[index] = mListAdapter.mItems[position];
                            DataHelper.SaveCachedListData<BIBlog>(allBlogs, "latest_blogs.txt", BookItApp.Auth.UserId);
                        }
                    }


                }
                catch(Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                }
            }
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Records a last-seen marker for blog posts when the fragment is destroyed.
            StaticPreferences.SetLastSeenForGallery(mActivity, PostTypeEnum.Blog);
        }
    }


}
