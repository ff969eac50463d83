/*
 * Binds a list of add-ons to rows of a list view, each row showing a name, price, short
 * description and, when the data has them, a photo, a variable-pricing information button and a
 * quantity spinner. Each time a row is bound, the parent screen decides whether it counts as
 * added: through its controller's request item when a controller exists, otherwise through its
 * preselected items. Add/remove clicks and quantity changes go back to the parent, which holds the
 * selection. The adapter then redraws so rows show the parent's new state. Photos are decoded on a
 * background thread and applied only if the row still shows the same add-on.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using SharedCore;
using SharedCore.Domain;
using SharedCore.Helpers;
using TelleLio.AndroidNS.Helpers;
using BookItCore;
using Android.Graphics.Drawables.Shapes;
using TelleLio.Models.Models;
using TelleLio.AndroidNS.Listeners;
using System;

namespace TelleLio.AndroidNS.fragments
{
    /// <summary>
    /// The adapter is the change delegate for every row's quantity spinner, so one NumberChanged
    /// handler receives events from all rows.
    /// </summary>
    public class AWAddOnsSelectionAdapter : BaseAdapter<BIAddOn>, INumberSpinnerChangeDelegate
    {
        /// <summary>
        /// Positions index straight into this list, so the indexer, GetItemFromPosition and
        /// GetItemId all fail with an out-of-range position.
        /// </summary>
        public List<BIAddOn> mItems;
        public APPAppointmentItem mRequestItem;
        Context mContext;
        AWAddOnsSelection mParent;
        public AWAddOnsSelectionAdapter(Context pContext, AWAddOnsSelection pParent, List<BIAddOn> pData ) : base()
        {
            mContext = pContext;
            mItems = pData;
            mParent = pParent;
        }

        public List<BIAddOn> GetItems() {
            return mItems;
        }

        public BIAddOn GetItemFromPosition( int pPosition)
        {
            return mItems[pPosition];
        }

        public override BIAddOn this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count  
        {  
            get { return mItems.Count; }  
        }  

        /// <summary>
        /// The row id is the add-on's AddOnId, not its position.
        /// </summary>
        public override long GetItemId(int position)
        {
            return mItems[position].AddOnId;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {

            // Rows are recycled, so each view property below is set again on every bind; otherwise
            // a reused row would keep the previous add-on's photo, buttons or spinner.
            if (convertView == null)
            {
                LayoutInflater inflater = (LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService);
                convertView = inflater.Inflate(Resource.Layout.fragment_item_addon_selection, null);
            }

            // A position past the end of the list returns the inflated or recycled row without
            // binding it.
            if (mItems.Count > position)
            {  

                BIAddOn item = mItems[position];

                ImageView ivPhoto = convertView.FindViewById<ImageView>(Resource.Id.ivPhoto);
                ThemeTextView tvName = convertView.FindViewById<ThemeTextView>(Resource.Id.tvName);
                ThemeTextView tvPrice = convertView.FindViewById<ThemeTextView>(Resource.Id.tvPrice);
                Button btnAdd = convertView.FindViewById<Button>(Resource.Id.btnAdd);
                Button btnInformation = convertView.FindViewById<Button>(Resource.Id.btnInformation);
                ThemeTextView tvDescription = convertView.FindViewById<ThemeTextView>(Resource.Id.tvDescription);
                LinearLayout llPhoto = convertView.FindViewById<LinearLayout>(Resource.Id.llPhoto);
                NumberSpinner nsQuantity = convertView.FindViewById<NumberSpinner>(Resource.Id.nsQuantity);

                tvName.Type = LabelType.SubtitleText;

                bool isAdded = false;

                // When a controller exists, its request item alone decides the state and the
                // preselected items are ignored, even when that request item or its SelectedAddOns
                // is null.
                if (mParent.AWController != null)
                {
                    if (mParent.AWController.mRequestItem != null)
                    {
                        if (mParent.AWController.mRequestItem.SelectedAddOns != null && mParent.AWController.mRequestItem.SelectedAddOns.Any(x => x.AddOnId == item.AddOnId))
                        {
                            isAdded = true;
                        }
                    }
                }
                else if (mParent.mPreselectedItems != null)
                {
                    if (mParent.mPreselectedItems != null && mParent.mPreselectedItems.Any(x => x.AddOnId == item.AddOnId))
                    {
                        isAdded = true;
                    }
                }

                tvName.Type = LabelType.TitleText;
                tvPrice.Type = LabelType.SubtitleText;


                tvName.Text = item.Name;
                tvPrice.Text = StringFormatHelper.GetCurrency(item.Price);
                tvDescription.Text = item.ShortDescription;

                // Hidden by default, because a recycled row may come from an add-on that had
                // variable prices.
                btnInformation.Visibility = ViewStates.Gone;
                btnInformation.TextSize = 10;
                btnInformation.SetTypeface(BookItApp.Theme.SubtitleFont, 0);


                if (item.VariablePrice != null && item.VariablePrice.VariablePrices != null && item.VariablePrice.VariablePrices.Count > 0)
                {
                    btnInformation.Visibility = ViewStates.Visible;
                    LocalOnClickListener lVariablePrices = new LocalOnClickListener();
                    lVariablePrices.HandleOnClick = () =>
                    {
                        // The page is chosen by the add-on price type, sent as its integer value,
                        // and the add-on id.
                        string url = SharedConfig.BookingEndpoint + "Book/VariablePricing?pType=" + ((Int32)VariablePriceType.ADDON) + "&pId=" + item.AddOnId;
                        WebViewerActivity.OpenActivity(mContext, url);
                    };
                    btnInformation.SetOnClickListener(lVariablePrices);
                }

                // The click handler captures isAdded from this bind, so a click always asks the
                // parent for the opposite state. NotifyDataSetChanged then rebinds the rows so
                // isAdded is read again from the parent.
                SetAddRemoveBtn(btnAdd, isAdded);
                LocalOnClickListener lOnClickListenerAddRemove = new LocalOnClickListener();
                lOnClickListenerAddRemove.HandleOnClick = () =>
                {
                    mParent.AddRemoveAddOn(item, !isAdded);
                    NotifyDataSetChanged();
                };
                btnAdd.SetOnClickListener(lOnClickListenerAddRemove);

                if (!String.IsNullOrEmpty(item.Photo))
                {
                    ivPhoto.Visibility = ViewStates.Visible;
                    // Clears the old image so a recycled row shows no other add-on's photo while
                    // the new one decodes.
                    ivPhoto.SetImageDrawable(null);
                    string lPhotoTag = item.AddOnId.ToString();
                    // The tag marks which add-on this ImageView is waiting for, and the UI-thread
                    // callback checks it.
                    ivPhoto.Tag = lPhotoTag;
                    // The base64 text is turned into bytes here, on the UI thread. Only the bitmap
                    // decoding runs on the worker thread.
                    byte[] imageBytes = System.Convert.FromBase64String(item.Photo);

                    // The UI-thread post casts mContext to Activity, so this adapter needs an
                    // Activity as its context.
                    Thread thread = new Thread(() =>
                    {
                        Bitmap imageBitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                        ((Activity)mContext).RunOnUiThread(() =>
                        {
                            // The bitmap is dropped if decoding gave null or if the row was
                            // rebound meanwhile. For example, a row reused for add-on 7 has tag
                            // "7", so a late bitmap for add-on 3 is not shown.
                            if (imageBitmap != null && ivPhoto.Tag != null && ivPhoto.Tag.ToString() == lPhotoTag)
                            {
                                ivPhoto.SetImageBitmap(imageBitmap);
                            }
                        });

                    });
                    thread.Start();
                }
                else
                {
                    // Clearing the tag makes any pending decode for this view skip its result.
                    ivPhoto.Tag = null;
                    ivPhoto.Visibility = ViewStates.Gone;
                }

                // Hidden unless the add-on allows several quantities, for the same recycling
                // reason.
                nsQuantity.Visibility = ViewStates.Gone;
                if (item.AllowMultipleQuantities)
                {
                    nsQuantity.Visibility = ViewStates.Visible;
                    // The object id carries the AddOnId back through NumberChanged, so the change
                    // can be matched to its add-on.
                    nsQuantity.SetObjectId(item.AddOnId);
                    nsQuantity.SetValue(item.QuantityPurchased);
                    nsQuantity.EnableDropDown(null);
                    nsQuantity.SetChangeDelegate(this);
                }

            }

            return convertView;
        }

        /// <summary>
        /// An added row gets a light-gray outlined "Remove" button with a transparent fill. Any
        /// other row gets a filled green "+ Add" button. Text size is 10dp, converted to pixels and
        /// set in pixel units.
        /// </summary>
        private void SetAddRemoveBtn(Button btnAddRemove, Boolean isAdded)
        {
            if (isAdded)
            {
                btnAddRemove.Text = AppLocalization.Labels.common_remove;

                var shape = new GradientDrawable();
                shape.SetColor((int)Color.Transparent);
                shape.SetStroke(1, Color.LightGray);
                shape.SetShape(ShapeType.Rectangle);

                btnAddRemove.Background = shape;

                btnAddRemove.SetTextColor(Color.LightGray);
                btnAddRemove.SetTypeface(BookItApp.Theme.SubtitleFont, 0);
                btnAddRemove.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels( 10, mContext));
            }
            else
            {
                btnAddRemove.Text = "+ " + AppLocalization.Labels.common_add;
                Color parsedColor = Color.ParseColor("#9ccc65");
                var shape = new GradientDrawable();
                shape.SetColor((int)parsedColor);
                shape.SetStroke(1, parsedColor);
                shape.SetShape(ShapeType.Rectangle);

                btnAddRemove.Background = shape;
                btnAddRemove.SetTextColor(Color.White);
                btnAddRemove.SetTypeface(BookItApp.Theme.SubtitleFont, 0);
                btnAddRemove.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels( 10, mContext));
            }
        }

        /// <summary>
        /// Looks up the add-on by the spinner's object id and passes the new quantity to the
        /// parent. An id with no matching item is ignored, and no redraw is requested here.
        /// </summary>
        public void NumberChanged(long pObjRefId, long pNumber)
        {
            BIAddOn lAddOn = mItems.Where(x => x.AddOnId == pObjRefId).FirstOrDefault();
            if( lAddOn != null)
            {
                mParent.ChangedQuantity(lAddOn, pNumber);
            }
        }
    }
}
