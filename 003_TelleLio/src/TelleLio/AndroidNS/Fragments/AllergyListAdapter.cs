/*
 * Adapts a list of user allergies to an Android list, showing each allergy's description in a
 * shared row layout. Rows are highlighted when their position is in the list returned by a
 * caller-supplied callback.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Text.Method;
using Android.Views;
using Android.Widget;
using Newtonsoft.Json;
using SharedCore.Domain;
using Android.Content;
using Android.OS;

namespace TelleLio.AndroidNS.fragments
{
    public class AllergyListAdapter : BaseAdapter<APPUserAllergy>
    {
        /// <summary>
        /// The caller's list is held without copying, so Count and the indexer reflect whatever the
        /// caller later adds or removes.
        /// </summary>
        public List<APPUserAllergy> mItems;
        Activity mContext;
        /// <summary>
        /// Evaluated on every GetView call, so highlighting follows the caller's current selection
        /// rather than a snapshot taken at construction.
        /// </summary>
        Func<List<int>> mSelectedPositions;

        public AllergyListAdapter(Activity c, List<APPUserAllergy> pItems, Func<List<int>> pSelectedPositions)
        {
            mItems = pItems;
            mContext = c;            
            mSelectedPositions = pSelectedPositions;
        }


        public override APPUserAllergy this[int position] { get { return mItems[position]; } }
        public override int Count { get { return mItems.Count; } }
        /// <summary>
        /// The id is just the position, so ids change if items are reordered or removed.
        /// </summary>
        public override long GetItemId(int position) { return position; }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = mItems[position];
            View view = convertView;

            if (view == null) // no view to re-use, create new
                view = mContext.LayoutInflater.Inflate(Resource.Layout.List_PlaygroupItemBasic, null);


            ThemeTextView txtSubTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvTitle);

            txtSubTitle.Type = LabelType.SubtitleText;

            ThemeTextView txtDescription = view.FindViewById<ThemeTextView>(Resource.Id.tvDescription);
            ImageView imgStatus = view.FindViewById<ImageView>(Resource.Id.tvStatusIcon);

            txtSubTitle.Text = item.AllergyDesc;

            // The layout has a description and status icon that this list never uses, so both are
            // hidden on every bind.
            txtDescription.Visibility = ViewStates.Gone;
            imgStatus.Visibility = ViewStates.Gone;

            // The selection highlight is set again from the caller's selected positions, so a
            // reused row does not keep another row's highlight.
            if (mSelectedPositions().Contains(position))
            {
                view.ShowSelectedView(true);
            }
            else
            {
                view.RemoveSelectedView();
            }

            return view;
        }
    }
}
