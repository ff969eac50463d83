/*
 * Shows one photo in a preview fragment and passes its bytes through the per-user cached-list
 * store instead of the intent. OpenActivity saves the bytes as a one-item list under
 * "currentChatPhotoPreview" for the signed-in user and then starts the activity. OnCreate reads
 * that entry back, decodes the first byte array into a Bitmap and hands it to
 * PreviewPhotosFragment at index 0. It reuses the postListContainerActivity layout for its
 * flContainer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.fragments;
using Android.App;
using Android.OS;
using Android.Content.PM;
using Android.Graphics;
using Android.Content;
using TelleLio.AndroidNS.Helpers;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS
{
    [Activity(
        Label = "Preview Photo",
        MainLauncher = false,
        Icon = "@drawable/ic_launcher",
        Theme = "@style/MyAppTheme",
        ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class PreviewPhotoActivity : BaseActivity
    {
        /// <summary>
        /// Open Preview activity
        /// </summary>
        public static void OpenActivity(Context pCtx, byte[] photo)
        {
            try
            {
                Intent act = new Intent(pCtx, typeof(PreviewPhotoActivity));
                // OnCreate must read the same key with the same user id for the photo to be found.
                DataHelper.SaveCachedListData(new List<byte[]> { photo }, "currentChatPhotoPreview", TelleLioApp.Auth.UserId);
                pCtx.StartActivity(act);
            }
            catch (Exception e)
            {
                // A failure is only logged, and the activity is not started if it occurs before
                // StartActivity.
                Console.WriteLine(e);
            }
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.postListContainerActivity);


            // Read data
            var bitmapData = DataHelper.GetCachedListData<byte[]>("currentChatPhotoPreview", TelleLioApp.Auth.UserId);
            Bitmap bitmap = null;
            // With no cached data, bitmap stays null and the fragment receives a list holding a
            // single null.
            if (bitmapData != null && bitmapData.Data != null && bitmapData.Data.Count > 0)
            {
                byte[] bitmapBytes = bitmapData.Data.First();
                BitmapFactory.Options options = new BitmapFactory.Options();
                // Both preset out-dimensions and the requested size passed to
                // CalculateInSampleSize are 100.
                int size = 100;
                options.OutHeight = size;
                options.OutWidth = size;
                options.InSampleSize = StaticHelper.CalculateInSampleSize(options, size, size);
                bitmap = BitmapFactory.DecodeByteArray(bitmapBytes, 0, bitmapBytes.Length, options);
            }

            AndroidX.Fragment.App.FragmentTransaction transaction = SupportFragmentManager.BeginTransaction();
            // Index 0 selects the only bitmap in the list.
            transaction.Replace(Resource.Id.flContainer, new PreviewPhotosFragment(new List<Bitmap> { bitmap }, 0), "Preview");
            transaction.Commit();
        }
    }
}
