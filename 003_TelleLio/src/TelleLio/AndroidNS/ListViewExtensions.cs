/*
 * Shows or hides an "empty data" message next to a ListView. The message view is added to the
 * list's container and set as the list's EmptyView, so the ListView itself switches between the
 * list and the message based on its adapter's contents. ShowEmptyMessage inflates the message once
 * and afterwards reuses the view it finds by id. HideEmptyMessage detaches it and sets it to Gone.
 */
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TelleLio.AndroidNS
{
    public static class ListViewExtensions
    {
        public static void ShowEmptyMessage(this ListView pView, string pMessage, bool pCenter = false)
        {
            // When the list sits inside a SwipeRefreshLayout, the message is added to that
            // layout's parent. The result is the same container in ShowEmptyMessage and
            // HideEmptyMessage.
            var parentView = (ViewGroup)pView.Parent;
            if (pView.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout)
            {
                parentView = (ViewGroup)pView.Parent.Parent;
            }
                
            // If the container already has a view with this id, it is reused in the else branch
            // rather than inflated again, so repeated calls leave a single message view.
            if (parentView.FindViewById<LinearLayout>(Resource.Id.listViewEmptyDataMessage) == null)
            {
                var emptyView = LayoutInflater.From(pView.Context).Inflate(Resource.Layout.I_ListViewEmptyDataMessage, null, false);
                var text = emptyView.FindViewById<ThemeTextView>(Resource.Id.emptyListStateMessageLabel);
                text.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(pView.Context, Resource.Color.softGray));
                parentView.AddView(emptyView);
                text.Text = pMessage;
                pView.EmptyView = emptyView;
            }
            else
            {
                var emptyView = parentView.FindViewById<LinearLayout>(Resource.Id.listViewEmptyDataMessage);
                var text = parentView.FindViewById<ThemeTextView>(Resource.Id.emptyListStateMessageLabel);
                // Visibility is reset because HideEmptyMessage sets the message to Gone.
                emptyView.Visibility = ViewStates.Visible;
                text.Visibility = ViewStates.Visible;
                text.SetTextColor(AndroidX.Core.Content.ContextCompat.GetColorStateList(pView.Context, Resource.Color.softGray));
                text.Text = pMessage;
                pView.EmptyView = emptyView;
            }

        }

        public static void HideEmptyMessage(this ListView pView)
        {
            // EmptyView is cleared first so the ListView no longer toggles the message back on
            // when the adapter is empty.
            pView.EmptyView = null;
            var parentView = (ViewGroup)pView.Parent;
            if (pView.Parent is AndroidX.SwipeRefreshLayout.Widget.SwipeRefreshLayout)
            {
                parentView = (ViewGroup)pView.Parent.Parent;
            }
            if (parentView.FindViewById<LinearLayout>(Resource.Id.listViewEmptyDataMessage) != null)
            {
                parentView.FindViewById<LinearLayout>(Resource.Id.listViewEmptyDataMessage).Visibility = ViewStates.Gone;
            }
        }
    }
}
