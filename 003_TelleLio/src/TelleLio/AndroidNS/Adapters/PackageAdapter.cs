/*
 * Binds package items, sorted by Sequence, to list rows showing the name, short description,
 * price, membership plan details, an optional photo and an expandable full description. GetView
 * first hides or resets every optional view, then shows it again from the item, because a recycled
 * row keeps whatever the previous bind left. Whether a description is expanded is stored on the
 * package object, so a row scrolled away and back shows it the same way. Tapping the details link
 * opens PackageContentsActivity for that package. The photo is decoded on a new background thread
 * on every bind.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using AndroidX.Core.Content;
using TelleLio.Models.Enums;
using Newtonsoft.Json;
using Xamarin.Auth;
using TelleLio.AndroidNS.Listeners;
using TelleLio.AndroidNS.Helpers;
using BookItCore.AppLocalization;
namespace TelleLio.AndroidNS.Adapters
{
    /// <summary>
    /// The indexer, Count and GetItemId all read the sorted mItems list, so positions follow the
    /// displayed order rather than the order of the caller's list.
    /// </summary>
    public class PackageAdapter : BaseAdapter<SharedCore.Domain.APPPackage>
    {
        /// <summary>
        /// Sorted list built in the constructor; it is never null and is empty when no items were
        /// passed.
        /// </summary>
        List<SharedCore.Domain.APPPackage> mItems;
        /// <summary>
        /// Used for inflation and resources, and cast to Activity to start activities and post to
        /// the UI thread, so it must be an Activity or those casts throw.
        /// </summary>
        Context mContext;
        long mSelectedLocationId;
        const int mMaxShowDescLength = 128;

        /// <summary>
        /// OrderBy is stable, so packages with equal Sequence keep their input order: sequences 2,
        /// 1, 2 for A, B, C give B, A, C. The list is new, but the package objects are shared with
        /// the caller, so toggling IsDescriptionExpanded also changes the caller's items.
        /// </summary>
        public PackageAdapter(Context pContext, List<SharedCore.Domain.APPPackage> pItems, long pLocationId = 0) : base()
        {
            mContext = pContext;
            mItems = new List<SharedCore.Domain.APPPackage>();
            if(pItems != null)
            {
                mItems = pItems.OrderBy(x => x.Sequence).ToList();
            }
        }

        public override SharedCore.Domain.APPPackage this[int position]
        {
            get { return mItems[position]; }
        }

        public override int Count
        {
            get { return mItems.Count; }
        }

        public override long GetItemId(int position)
        {
            // Returns the package's own id rather than the position, so the id stays with the
            // item.
            return mItems[position].PackageId;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A reused view still holds the previous item's text, visibility and listeners, which
            // is why each view below is reset before it is filled.
            if (convertView == null) // otherwise create a new one
                convertView = ((LayoutInflater)mContext.GetSystemService(Context.LayoutInflaterService)).Inflate(Resource.Layout.custom_package_layout, null);

            // Fonts are applied again on every bind, including recycled rows.
            ThemeHelper.SetCustomFont(convertView.FindViewById<ViewGroup>(Resource.Id.packageContainer), mContext);

            SharedCore.Domain.APPPackage item = mItems[position];
            ThemeTextView tvPackageTitle = convertView.FindViewById<ThemeTextView>(Resource.Id.tvPackageTitle);
            tvPackageTitle.Type = LabelType.SubtitleText;
            TextView tvPackageShortDesc = convertView.FindViewById<TextView>(Resource.Id.tvPackageShortDesc);
            TextView tvPackageDesc = convertView.FindViewById<TextView>(Resource.Id.tvPackageDesc);
            TextView tvMembershipLimitation = convertView.FindViewById<TextView>(Resource.Id.tvMembershipLimitation);
            TextView tvPackagePrice = convertView.FindViewById<TextView>(Resource.Id.tvPackagePrice);
            TextView tvPackagePlan = convertView.FindViewById<TextView>(Resource.Id.tvPackagePlan);
            ImageView ivPackagePhoto = convertView.FindViewById<ImageView>(Resource.Id.ivPackagePhoto);

            ImageView ivHandleIcon = convertView.FindViewById<ImageView>(Resource.Id.ivHandleIcon);
            Button btnReadMorePackageDesc = convertView.FindViewById<Button>(Resource.Id.btnReadMorePackageDesc);
            LinearLayout reccuringPBView = convertView.FindViewById<LinearLayout>(Resource.Id.RecurringPaymentBreak);
            TextView tvRecurring = convertView.FindViewById<TextView>(Resource.Id.TvRecurring);

            // The recurring-payment and plan rows start hidden and are shown again only in the
            // membership branch below.
            reccuringPBView.Visibility = ViewStates.Gone;

            LinearLayout planLayer = convertView.FindViewById<LinearLayout>(Resource.Id.planPeriodLayout);
            TextView tvPlanPeriod = convertView.FindViewById<TextView>(Resource.Id.tvPlan);
            planLayer.Visibility = ViewStates.Gone;

            tvPackageTitle.Text = item.Name;
            tvMembershipLimitation.Visibility = ViewStates.Gone;
            if (!string.IsNullOrWhiteSpace(item.LimitationSubDescription))
            {
                tvMembershipLimitation.Visibility = ViewStates.Visible;
                tvMembershipLimitation.Text = item.LimitationSubDescription;
            }
            tvPackageShortDesc.Text = item.ShortDescription;
            tvPackageDesc.Text = "";
            tvPackagePrice.Text = SharedCore.Helpers.StringFormatHelper.GetCurrency(item.Price);


            // The details link is styled as underlined text in the action color.
            // SetOnClickListener replaces the previous listener, so the link always opens the
            // package currently bound to this row.
            tvPackagePlan.Text = "View Details";
            tvPackagePlan.PaintFlags = PaintFlags.UnderlineText;
            tvPackagePlan.SetTextColor(BookItApp.Theme.ActionColor);
            tvPackagePlan.Clickable = true;
            tvPackagePlan.Enabled = true;

            LocalOnClickListener tvPackagePlanTap = new LocalOnClickListener();
            tvPackagePlanTap.HandleOnClick = () =>
            {
                PackageContentsActivity.OpenActivity((Activity)mContext, item.PackageId);
            };
            tvPackagePlan.SetOnClickListener(tvPackagePlanTap);

            ivHandleIcon.Visibility = ViewStates.Gone;
            // Ongoing payment wins over a fixed length: with IsOngoingPayment set, the row reads
            // "Ongoing plan" even if PlanLength has a value. A PlanLength of 6 gives "6 ", then
            // the PaymentFrequency text, then " plan". Autorenewal is checked separately and can
            // appear alongside either. Non-membership packages keep both rows hidden.
            if (item.PackageType == Package.PackageTypes.Membership)
            {
                if(item.IsOngoingPayment)
                {
                    planLayer.Visibility = ViewStates.Visible;
                    tvPlanPeriod.Text = "Ongoing plan";
                }
                else if (item.PlanLength != null)
                {
                    planLayer.Visibility = ViewStates.Visible;
                    tvPlanPeriod.Text = $"{item.PlanLength.Value} {item.PaymentFrequency} plan";
                }

                if (item.IsAutorenewed)
                {
                    reccuringPBView.Visibility = ViewStates.Visible;
                    tvRecurring.Text = "Automatically Renews";
                }
            }

            // The old image is cleared and a new token is stored in Tag before decoding starts. A
            // decode still running for this row's previous item then sees a different Tag and is
            // discarded.
            ivPackagePhoto.SetImageDrawable(null);
            var photoToken = new Java.Lang.Object();
            ivPackagePhoto.Tag = photoToken;
            if (item.Photo != null)
            {
                ivPackagePhoto.Visibility = ViewStates.Visible;
                ivPackagePhoto.ClipToOutline = true;

                // Decoding runs off the UI thread and the bitmap is set back on it. A decode is
                // applied only if the row still shows the bind that started it. A null result
                // (undecodable bytes) leaves the row without an image.
                new System.Threading.Thread(new System.Threading.ThreadStart(delegate
                {
                    var imageBitmap = BitmapFactory.DecodeByteArray(item.Photo, 0, item.Photo.Length);

                    ((Activity)mContext).RunOnUiThread(() =>
                    {
                        if (imageBitmap != null && photoToken.Equals(ivPackagePhoto.Tag))
                        {
                            ivPackagePhoto.SetImageBitmap(imageBitmap);
                        }
                    });
                })).Start();

            }
            else
            {
                ivPackagePhoto.Visibility = ViewStates.Gone;
            }



            // The read more button stays hidden unless there is a full description. When it is
            // shown, its label and arrow follow the state stored on the item.
            btnReadMorePackageDesc.TextSize = 10;
            btnReadMorePackageDesc.Visibility = ViewStates.Gone;
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                btnReadMorePackageDesc.Visibility = ViewStates.Visible;
                // Expanded shows the full text, the read less label and an up arrow; collapsed
                // empties the full text and shows read more with a down arrow. SetBounds is needed
                // because SetCompoundDrawables, unlike its WithIntrinsicBounds variant, draws
                // nothing without bounds.
                if (item.IsDescriptionExpanded)
                {
                    tvPackageShortDesc.Text = item.ShortDescription;
                    tvPackageDesc.Text = item.Description;
                    btnReadMorePackageDesc.Text = Labels.common_readLess;
                    Drawable img = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_keyboard_arrow_up_24dp);
                    img.SetColorFilter(new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.bookItPrimaryGrey)), PorterDuff.Mode.SrcIn));
                    img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
                    btnReadMorePackageDesc.SetCompoundDrawables(img, null, null, null);
                }
                else
                {
                    tvPackageShortDesc.Text = item.ShortDescription;
                    tvPackageDesc.Text = "";
                    btnReadMorePackageDesc.Text = Labels.common_readMore;
                    Drawable img = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_keyboard_arrow_down_24dp);
                    img.SetColorFilter(new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.bookItPrimaryGrey)), PorterDuff.Mode.SrcIn));
                    img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
                    btnReadMorePackageDesc.SetCompoundDrawables(img, null, null, null);
                }
            }
            else
            {
                // Without a description, the full-text view is made visible but still holds the
                // empty text set earlier.
                btnReadMorePackageDesc.Visibility = ViewStates.Gone;
                tvPackageShortDesc.Text = item.ShortDescription;
                tvPackageDesc.Visibility = ViewStates.Visible;
            }
            // A tap flips the flag on the package and updates this row's views directly, without
            // notifying the adapter. Later binds read the same flag, so the state survives
            // recycling.
            LocalOnClickListener btnReadMorePackageDescTap = new LocalOnClickListener();
            btnReadMorePackageDescTap.HandleOnClick = () =>
            {
                item.IsDescriptionExpanded = !item.IsDescriptionExpanded;
                if (item.IsDescriptionExpanded)
                {
                    tvPackageShortDesc.Text = item.ShortDescription;
                    tvPackageDesc.Text = item.Description;
                    btnReadMorePackageDesc.Text = Labels.common_readLess;
                    Drawable img = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_keyboard_arrow_up_24dp);
                    img.SetColorFilter(new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.bookItPrimaryGrey)), PorterDuff.Mode.SrcIn));
                    img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
                    btnReadMorePackageDesc.SetCompoundDrawables(img, null, null, null);
                }
                else
                {
                    tvPackageShortDesc.Text = item.ShortDescription;
                    tvPackageDesc.Text = "";
                    btnReadMorePackageDesc.Text = Labels.common_readMore;
                    Drawable img = ContextCompat.GetDrawable(mContext, Resource.Drawable.ic_keyboard_arrow_down_24dp);
                    img.SetColorFilter(new PorterDuffColorFilter(new Color(ContextCompat.GetColor(mContext, Resource.Color.bookItPrimaryGrey)), PorterDuff.Mode.SrcIn));
                    img.SetBounds(0, 0, img.IntrinsicWidth, img.IntrinsicHeight);
                    btnReadMorePackageDesc.SetCompoundDrawables(img, null, null, null);
                }
            };
            btnReadMorePackageDesc.SetOnClickListener(btnReadMorePackageDescTap);

            return convertView;
        }

    }
}
