/*
 * Shows a MAUI Page inside an Android fragment. OnCreate builds a MauiContext from the app's
 * services. OnCreateView, which Android calls afterwards, wraps the page in a MauiPageView that
 * turns the page into its platform view and lays it out to fill the fragment.
 */
using Android.OS;
using Android.Views;
using CustomControls.Android;
using AndroidX.Fragment.App;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Platform;
using TelleLio.AndroidNS.Helpers;

namespace TelleLio.AndroidNS.MauiFragments
{
    public class MauiPageFragment : Fragment
    {
        Page _mauiPage;
        MauiContext _mauiContext;

        public MauiPageView MauiPageView { get; set; }

        public long Id { get; set; }

        public MauiPageFragment(Page page, long index=0)
        {
            _mauiPage = page;
            Id = index;
        }


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            MauiApp mauiApp = BookItApp.GetMauiApp();
                // The context is the activity that GetMauiApp registered as a service, not
                // necessarily the fragment's own host.
                _mauiContext = new MauiContext(mauiApp.Services);
        }

        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // A new MauiPageView, and with it a new handler for the same page, is built each time
            // the fragment's view is recreated.
            MauiPageView = new MauiPageView(_mauiPage, _mauiContext);
            return MauiPageView;
        }

    }


    public class MauiPageView : ViewGroup
    {
        public readonly IViewHandler _handler;

        public MauiPageView(Page mauiPage, MauiContext mauiContext) : base(mauiContext.Context)
        {
            // ToHandler creates the page's platform view, which becomes this group's only child.
            _handler = mauiPage.ToHandler(mauiContext);
            AddView((Android.Views.View)_handler.PlatformView);
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            if (_handler.PlatformView is Android.Views.View view)
            {
                // The child fills this view, laid out in this view's own coordinates.
                view.Layout(0, 0, r - l, b - t);
            }
        }
    }
}
