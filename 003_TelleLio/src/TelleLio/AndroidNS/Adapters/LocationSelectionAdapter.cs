/*
 * Lists company locations as tappable rows with a name and a two-line address. Tapping a row saves
 * that location as the current user's home location on a thread-pool thread. The fragment back
 * stack is popped at once, without waiting for the save to finish. Rows are recycled through a
 * ViewHolder kept in the view's Tag.
 */
using System;
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using TelleLio.AndroidNS.Listeners;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using System.Threading;

namespace TelleLio.AndroidNS.Adapters
{
    public class LocationSelectionAdapter : BaseAdapter<APPCompanyLocation>
    {
        private Activity activity;
        private LayoutInflater mInflater;
        private List<APPCompanyLocation> locations;

        public LocationSelectionAdapter(Activity act, List<APPCompanyLocation> locs) : base()
        {
            activity = act;
            locations = locs;
            mInflater = LayoutInflater.From(act);
        }


        public override APPCompanyLocation this[int position]
        {
            get { return locations[position]; }
        }

        public override int Count => locations.Count;

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            ViewHolder viewHolder;

            // The row's text views are inflated and cached only when no recycled row is supplied.
            if (convertView == null)
            {
                viewHolder = new ViewHolder();
                convertView = mInflater.Inflate(Resource.Layout.LocationSelectionRow, parent, false);
                viewHolder.tvTitle = convertView.FindViewById<TextView>(Resource.Id.tvTitle);
                viewHolder.tvAddress1 = convertView.FindViewById<TextView>(Resource.Id.tvAddress1); 
                viewHolder.tvAddress2 = convertView.FindViewById<TextView>(Resource.Id.tvAddress2);

                convertView.Tag = viewHolder;
            }
            else
            {
                viewHolder = convertView.Tag as ViewHolder;
            }

            var noti = locations[position];
            
            viewHolder.tvTitle.Text = noti.LocationName;

            // The address lines are set only when the location has an address. The first line
            // reads "street, city province" and the second reads "postal code, country".
            if (noti.Address != null)
            {
                viewHolder.tvAddress1.Text = string.Format("{0}, {1} {2}", noti.Address.Address1, noti.Address.City, noti.Address.ProvinceName);
                viewHolder.tvAddress2.Text = string.Format("{0}, {1}", noti.Address.PostalCode, noti.Address.CountryName);
            }

            // A new listener is attached each time the row is bound and replaces the one from the
            // row's previous position. A recycled row therefore always selects the location it
            // currently shows.
            LocalOnClickListener clickListener = new LocalOnClickListener();

            clickListener.HandleOnClick = () => {
                SetLocation(noti);
                activity.FragmentManager.PopBackStack();
            };

            convertView.SetOnClickListener(clickListener);

            return convertView;
        }

        public void SetLocation(APPCompanyLocation loc)
        {
            // The work runs off the UI thread. The shared current-user object is changed in place
            // before being saved, so other code that reads it sees the new home location even if
            // the save fails. Any exception is only written to debug output.
            ThreadPool.QueueUserWorkItem(async (state) => {
                try
                {
                var service = await APPUserService.NewService();

                var user = TelleLioApp.CurrentUser;

                user.HomeLocationId = loc.LocationId;
                user.HomeLocation = loc;

                await service.InsertOrUpdateUserData(user, false);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debug.WriteLine(ex);
                }
            });
        }

        private class ViewHolder : Java.Lang.Object
        {
            public TextView tvTitle { get; set; }
            public TextView tvAddress1 { get; set; }
            public TextView tvAddress2 { get; set; }
        }
    }
}
