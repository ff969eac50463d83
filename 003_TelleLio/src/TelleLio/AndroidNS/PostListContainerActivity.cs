/*
 * Opens a portrait container that hosts one of four list fragments, chosen by the landingPage long
 * that OpenActivity puts on the intent. OnCreate reads that value back and compares it with the
 * Photos, Videos, Promos and Blogs values of PushLandingPages. It then replaces flContainer with
 * the matching fragment, passing true to its constructor and tagging it with its class name. A
 * value that matches none of them commits an empty transaction, and the container stays blank.
 */
using System;
using AndroidX.AppCompat.App;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.SwipeRefreshLayout.Widget;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Enums;


using SharedCore.Helpers;

using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Android.Widget;


namespace TelleLio.AndroidNS
{
    [Activity(
    Label = "Aftercare",
    MainLauncher = false,
    Icon = "@drawable/ic_launcher",
    Theme = "@style/MyAppTheme",
    WindowSoftInputMode = SoftInput.AdjustResize | SoftInput.StateHidden,
    ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Exported = false)]
    public class PostListContainerActivity : BaseActivity
    {
        /// <summary>
        /// Open this activity
        /// </summary>
        public static void OpenActivity(Context pCtx, long pLandingPage)
        {
            Intent act = new Intent(pCtx, typeof(PostListContainerActivity));
            // OnCreate reads this back with GetLongExtra under the same key; a missing extra reads
            // as 0.
            act.PutExtra("landingPage", pLandingPage);
            pCtx.StartActivity(act);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);
            SetContentView(Resource.Layout.postListContainerActivity);

            // Read passed data
            long lastPage = Intent.GetLongExtra("landingPage", 0);
            // The tags set below allow a later lookup with FindFragmentByTag.
            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            if (lastPage == PushLandingPages.Photos)
            {
                transaction.Replace(Resource.Id.flContainer, new PhotosFragment(true), "PhotosFragment");
            }
            else if (lastPage == PushLandingPages.Videos)
            {
                transaction.Replace(Resource.Id.flContainer, new VideosFragment(true), "VideosFragment");
            }
            else if (lastPage == PushLandingPages.Promos)
            {
                transaction.Replace(Resource.Id.flContainer, new PromosFragment(true), "PromosFragment");
            }
            else if (lastPage == PushLandingPages.Blogs)
            {
                transaction.Replace(Resource.Id.flContainer, new BlogFragment(true), "BlogFragment");
            }
            // Committed even when no branch matched, in which case the transaction holds no
            // operations.
            transaction.Commit();
        }

        protected override void OnResume()
        {
            // Adds nothing beyond the base behaviour.
            base.OnResume();
        }
    }
}
