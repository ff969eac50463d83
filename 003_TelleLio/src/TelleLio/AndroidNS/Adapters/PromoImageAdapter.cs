/*
 * Shows promotions as a horizontal strip of cards, each holding a picture decoded from Base64 text
 * and the promotion's title and description. OnCreateViewHolder inflates a card and hooks up its
 * image click. OnBindViewHolder then sizes the card to a third of the screen width and fills in
 * the picture and text. Tapping any picture sends the hosting HomeActivity to page 6, whichever
 * promotion it shows.
 */
using System;
using System.Collections.Generic;
using AndroidX.RecyclerView.Widget;
using Android.Views;
using Android.Util;
using SharedCore.Domain;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using static AndroidX.RecyclerView.Widget.RecyclerView;

namespace TelleLio.AndroidNS.Adapters
{
    /// <summary>
    /// Holds the promotion list it is given, not a copy, so changes to that list show up on the
    /// next bind or count.
    /// </summary>
    public class PromoImageAdapter : RecyclerView.Adapter
    {
        Context context;
        List<BIPromo> promos = new List<BIPromo>();

        public PromoImageAdapter(List<BIPromo> promotionObjs, Context context)
        {
            promos = promotionObjs;
            this.context = context;
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            View itemView = LayoutInflater.From(parent.Context).Inflate(Resource.Layout.layout_promo_image_item, parent, false);
            var vh = new PhotoViewHolder(itemView);

            // The handler is attached once, when the holder is created, so recycled holders don't
            // stack handlers.
            vh.Image.Click += Image_Click;
            return vh;
        }

        /// <summary>
        /// Needs the adapter's context to be a HomeActivity.
        /// </summary>
        private void Image_Click(object sender, EventArgs e)
        {
            (context as HomeActivity).SetCurrentPage(6, null);
        }


        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            var vh = holder as PhotoViewHolder;

            try
            {
                DisplayMetrics displayMetrics = context.Resources.DisplayMetrics;

                int deviceWidthDp = context.Resources.Configuration.ScreenWidthDp;
                // Converts the screen width from dp back to pixels; for example, 360 dp at density
                // 3 gives 1080 px.
                int deviceWidthPixels = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, deviceWidthDp, displayMetrics);

                var imageBytes = Base64.Decode(promos[position].PromoImage, Base64Flags.Default);
                using (var bitmap = BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length))
                {
                    // The card's LinearLayout is the image's grandparent, and it is made one third
                    // of the screen wide, so 1080 px gives 360 px.
                    LinearLayout itemLayout = (LinearLayout)vh.Image.Parent.Parent;
                    itemLayout.LayoutParameters.Width = deviceWidthPixels / 3;

                    vh.Image.SetImageBitmap(bitmap);
                    imageBytes = null;
                }

                vh.Text.Text = promos[position].PromoTitle + "\n" + promos[position].PromoDescription;
                imageBytes = null;
            }
            catch (Exception e)
            {
                SharedCore.Helper.MasterLogger.LogMsg("Could not decode Bitmap", e);
            }
        }


        public override int ItemCount
        {
            get { return promos.Count; }
        }

        /// <summary>
        /// Finds the image and text views once per inflated card so that binding doesn't search for
        /// them again.
        /// </summary>
        public class PhotoViewHolder : RecyclerView.ViewHolder
        {
            public ImageView Image { get; set; }
            public TextView Text { get; set; }

            public PhotoViewHolder(View itemView) : base(itemView)
            {
                // Locate and cache view references:
                Image = itemView.FindViewById<ImageView>(Resource.Id.iv1_itemPromoImage);
                Text = itemView.FindViewById<TextView>(Resource.Id.tv2_PromotitleDesc);
            }
        }
    }
}
