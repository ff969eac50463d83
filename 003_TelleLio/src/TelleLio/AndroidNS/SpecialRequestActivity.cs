/*
 * Shows a read-only special request: the instructions and message passed in the intent, plus any
 * cached photos as tappable thumbnails. OpenActivity packs the two strings as extras, and OnCreate
 * reads them back. OnCreate also loads the "currentApptPhotos" cache entry for the current user
 * and decodes each byte array into mPhotos. It then builds one thumbnail per decoded bitmap. Each
 * thumbnail stores its 1-based position as its Tag, and ViewPhoto turns that back into a 0-based
 * index for PreviewPhotosFragment, so the order of mPhotos and the tags must stay aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using AndroidX.RecyclerView.Widget;
using AndroidX.Core.Widget;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.backend;
using TelleLio.Models.Models;
using BookItCore;
using BookItCore.AppLocalization;
using SharedCore;
using SharedCore.AuthServices;
using SharedCore.Helpers;
using Fragment = AndroidX.Fragment.App.Fragment;
using FragmentTransaction = AndroidX.Fragment.App.FragmentTransaction;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Special Request", MainLauncher = false, Theme = "@style/MyAppTheme", ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class SpecialRequestActivity : BaseActivity
    {
        /// <summary>
        /// Holds only the photos that decoded successfully, in cache order; the thumbnail tags and
        /// the preview index refer to positions in this list.
        /// </summary>
        public List<Bitmap> mPhotos;
        BIServiceSpecialOptions mOptions;

        public static void OpenActivity(Context pCtx, string pInstructions, string pMessage)
        {
            // An exception while building or starting the intent is written to the console and
            // swallowed, so the caller gets no sign that the activity did not open.
            try
            {
                // Open form activity
                var intent = new Intent(pCtx, typeof(SpecialRequestActivity));
                intent.PutExtra("instructions", pInstructions);
                intent.PutExtra("message", pMessage);
                pCtx.StartActivity(intent);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this); //to spare us from having to transfer stuff to the MainActivityViewModel to use ChildClosing()

            SetContentView(Resource.Layout.activity_special_order_request); 

            // Either extra is null if the caller did not supply it; a null message falls back to
            // the no-messages text below.
            var instructions = Intent.GetStringExtra("instructions");
            var message = Intent.GetStringExtra("message");

            // The user id from LocalAuth keys the photo cache, so each user sees only the photos
            // cached under their own id.
            LocalAuth localAuth = new LocalAuth(PackageName);

            //Load the photos
            DataHelper.CachedListData<Byte[]> entry = DataHelper.GetCachedListData<Byte[]>("currentApptPhotos", localAuth.UserId); //load the photo
            mPhotos = new List<Bitmap>();
            if (entry != null)
            {
                //Convert the photos
                List<Byte[]> photos = entry.Data;
                if (photos != null)
                {
                    foreach (Byte[] photo in photos)
                    {
                        BitmapFactory.Options options = new BitmapFactory.Options();
                        // DecodeByteArray returns null for bytes it cannot decode, and those
                        // entries are skipped, so mPhotos can be shorter than the cached list.
                        Bitmap bmpPhoto = BitmapFactory.DecodeByteArray(photo, 0, photo.Length, options);
                        if (bmpPhoto != null)
                        {
                            mPhotos.Add(bmpPhoto);
                        }
                    }
                }
            }

            //Binding
            var tvContent = FindViewById<ThemeTextView>(Resource.Id.textViewSpecialRequestContent);
            var tvTitle = FindViewById<ThemeTextView>(Resource.Id.textViewSpecialRequestTitle);
            var tvLabel = FindViewById<ThemeTextView>(Resource.Id.textViewSpecialRequestLabel);
            var layout = FindViewById<LinearLayout>(Resource.Id.layoutSpecialReqPhotos);

            tvContent.Text = instructions;
            tvTitle.Type = LabelType.SubtitleText;
            tvTitle.Text = Labels.common_request;
            // A message that is empty or only whitespace counts as missing and shows the localized
            // no-messages text instead.
            tvLabel.Text = !string.IsNullOrWhiteSpace(message) ? message : Messages.common_noMessagesEntered;

            // The counter is 1-based so it can double as the tag; with three photos, tags 1, 2 and
            // 3 map to bitmaps 0, 1 and 2.
            for (var i = 1; i <= mPhotos.Count; i++)
            {
                ImageView image = new ImageView(this);
                LinearLayout.LayoutParams layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
                layoutParams.SetMargins(5, 0, 5, 0);
                // Every thumbnail gets the same weight, so the LinearLayout splits its space
                // evenly among them.
                layoutParams.Weight = 1;
                image.LayoutParameters = layoutParams;
                image.Background = GetDrawable(Resource.Drawable.small_border);
                image.SetScaleType(ImageView.ScaleType.Center);
                image.Tag = i;
                image.Enabled = true;
                image.Clickable = true;
                // The image variable is declared inside the loop, so each handler captures its own
                // view and passes the right tag.
                image.Click += delegate (object s, EventArgs e) { ViewPhoto(image); };
                //assign image
                image.SetImageBitmap(mPhotos.ElementAt<Bitmap>(i - 1));
                layout.AddView(image);
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        void ViewPhoto(ImageView pImageView)
        {
            // Reads back the 1-based position set in OnCreate, which is why one is subtracted
            // before it is passed to the preview.
            var position = (int)pImageView.Tag;
            if (mPhotos != null)
            {
                FragmentTransaction ft = SupportFragmentManager.BeginTransaction();
                Fragment fragment = new PreviewPhotosFragment(mPhotos, position - 1);
                // Replaces the body container with the preview and records it on the back stack,
                // so Back returns to the request view.
                ft.Replace(Resource.Id.body, fragment, "Preview");
                ft.AddToBackStack("photoPreviewFragment");
                ft.Commit();
            }
        }
    }
}
