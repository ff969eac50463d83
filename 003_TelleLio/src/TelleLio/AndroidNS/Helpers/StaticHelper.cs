using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Telephony;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using TelleLio.AndroidNS.domain;
using TelleLio.Models.Enums;
using TelleLio.Models.Models;
using Com.Nostra13.Universalimageloader.Core;
using Firebase.Iid;
using Plugin.Connectivity;
using SharedCore.AuthServices;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.Helper;
using SharedCore.WebServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;

namespace TelleLio.AndroidNS.Helpers
{
    public class StaticHelper
    {
        public const int ACTIVATION_SMS = 1;
        public const int ACTIVATION_EMAIL = 2;

        /// <summary>
        /// Returns true only when the SIM is in the Ready state; an absent, locked or not yet
        /// loaded SIM gives false.
        /// </summary>
        public static bool HasSmsService(Activity activity)
        {
            var result = false;
            var tMgr = activity.GetSystemService(Context.TelephonyService) as TelephonyManager;
            if (tMgr.SimState == SimState.Ready)
            {
                result = true;
            }

            return result;
        }

        public static string GetDeviceName()
        {
            string result = Build.Model;

            return result;
        }

        /// <summary>
        /// Uses the Firebase instance ID token as the device identifier; any exception while
        /// reading it yields an empty string instead.
        /// </summary>
        public static string GetDeviceID()
        {
            try
            {
                var info = FirebaseInstanceId.Instance;
                return info.Token;
            }
            catch (Exception )
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Open a link
        /// </summary>
        /// <param name="pContext"></param>
        /// <param name="url"></param>
        public static void GoToLink(Context pContext, string url)
        {
            try
            {
                if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                    url = "http://" + url;

                Android.Net.Uri uri = Android.Net.Uri.Parse(url);
                Intent openURL = new Intent(Intent.ActionView);
                openURL.SetData(uri);
                pContext.StartActivity(openURL);
            }
            catch (Exception ex)
            {
                // Any failure, including no app able to handle the intent, is logged; a toast is
                // shown only when the context is an Activity, since the toast helper works on
                // Activity.
                if (pContext is Activity)
                    ((Activity)pContext).ToastMessage("Could not open invalid link.", ToastMessageStatus.Error);

                MasterLogger.LogMsg(ex);
            }

        }

        /// <summary>
        /// Fetches the thumbnail off the UI thread and, when the first returned resource has
        /// decodable bytes, sets it on the image view from the UI thread. An unsuccessful result,
        /// empty list, missing bytes or undecodable data leaves the view untouched, and the caller
        /// gets no callback either way.
        /// </summary>
        public static void DownloadThumbnail(Activity activity, ImageView pImageView, LocalAuth pAuth, long resourceId, long resourceType)
        {
            // The async lambda runs as an async void delegate, so the new thread ends at the first
            // await and the rest continues on a pool thread.
            new Thread(async () =>
            {

                BIResourceReturn thumbnailResource = await WebHandler.Instance.DownloadThumbnail(pAuth,
                    resourceType, resourceId, 0);
                if (thumbnailResource.Success && thumbnailResource.Resources.Count > 0)
                {
                    BIResource downloadedThumbnail = thumbnailResource.Resources.FirstOrDefault();
                    if (downloadedThumbnail.FileData != null)
                    {
                        Bitmap bm = BitmapFactory.DecodeByteArray(downloadedThumbnail.FileData, 0, downloadedThumbnail.FileData.Length);

                        if (bm != null)
                        {
                            activity.RunOnUiThread(() =>
                            {
                                pImageView.SetImageBitmap(bm);
                            });
                        }
                    }
                } 
            }).Start();
        }

        /// <summary>
        /// For each user id, downloads the profile photo and merges it into BookItApp.AllStaff and
        /// the local user store. An entry already in the list gets only its Photo replaced; an
        /// unknown user is added as a new APPUser built from the returned data. After the loop,
        /// pCompletionHandler runs on the UI thread and AllStaff is reloaded from the store.
        /// </summary>
        public static void DownloadPhotos(Activity pActivity, LocalAuth pAuth, List<long> pUserIds, Action pCompletionHandler)
        {
            ThreadPool.QueueUserWorkItem(async state =>
            {
                var svc = await APPUserService.NewService();

                //All Staff pics.
                byte[] pic = null;
                for (int i = 0; i < pUserIds.Count; i++)
                {
                    BIUserReturn retStaffMem = await WebHandler.Instance.GetProfilePhotoFor(pAuth, pUserIds[i]);
                    // A null return, a failed call or an empty photo string skips this id with
                    // nothing saved.
                    if (retStaffMem != null && retStaffMem.Success && !string.IsNullOrEmpty(retStaffMem.Users[0].Photo))
                    {
                        var staffMem = retStaffMem.Users[0];
                        // The photo arrives as a base64 string and is kept on APPUser as raw
                        // bytes.
                        pic = Convert.FromBase64String(retStaffMem.Users[0].Photo);

                        if (BookItApp.AllStaff != null)
                        {
                            var existingStaff = BookItApp.AllStaff.Where(x => x.UserId == pUserIds[i]).FirstOrDefault();
                            if (existingStaff != null)
                            {
                                existingStaff.Photo = pic;
                                await svc.InsertOrUpdateUserData(existingStaff, false);
                            }
                            else
                            {
                                // Two separate APPUser objects are built from the same data: one
                                // for the in-memory list, one passed to the store.
                                BookItApp.AllStaff.Add(new APPUser(staffMem));
                                await svc.InsertOrUpdateUserData(new APPUser(staffMem), false);
                            }
                        }
                        else
                        {
                            // The list is created on first use, so later ids in the loop find it
                            // and take the branch above.
                            BookItApp.AllStaff = new List<APPUser>();
                            BookItApp.AllStaff.Add(new APPUser(staffMem));
                            await svc.InsertOrUpdateUserData(new APPUser(staffMem), false);
                        }
                    }
                }

                // The callback is posted, not awaited, so it may run before or after the reload
                // below; any exception it throws is swallowed.
                pActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        if (pCompletionHandler != null)
                        {
                            pCompletionHandler();
                        }

                    }
                    catch (Exception)
                    {
                        Console.WriteLine();
                    }
                });

                // Replaces the in-memory list wholesale with the stored users of every role except
                // CustomerUser.
                BookItApp.AllStaff = await svc.GetAllWithChildren(x => x.RoleId != Roles.CustomerUser, true);
            });
            return;
        }

        /// <summary>
        /// Hides the soft keyboard using the focused view's window token. With nothing focused, a
        /// new View supplies the token. Any exception is ignored, so callers need no checks.
        /// </summary>
        public static void HideKeyboard(Activity activity)
        {
            try
            {
                var imm = activity.GetSystemService(Context.InputMethodService) as InputMethodManager;
                var currentFocus = activity.CurrentFocus;
                if (currentFocus == null)
                {
                    currentFocus = new View(activity);
                }
                imm.HideSoftInputFromWindow(currentFocus.WindowToken, 0);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Shows a non-cancelable spinner built from the ProgressBarView layout; the caller owns
        /// the returned dialog and must dismiss it.
        /// </summary>
        public static ProgressDialog GetLoadingDialog(Context ctx)
        {
            var pd = new ProgressDialog(ctx);
            // Show comes before SetContentView because ProgressDialog sets up its own layout when
            // first shown, which would replace a custom layout set earlier.
            pd.Show();
            pd.SetContentView(Resource.Layout.ProgressBarView);
            pd.SetCancelable(false);
            // A transparent frame means only the custom layout is drawn.
            pd.Window.SetBackgroundDrawable(new ColorDrawable(Color.Transparent));
            return pd;
        }

        /// <summary>
        /// Hashes the string's UTF-8 bytes and writes each of the 32 digest bytes as two lowercase
        /// hex digits, giving a 64-character string; equal inputs always give equal output.
        /// </summary>
        public static string GetSha256Hash(string inStr)
        {
            var m_Hasher = new System.Security.Cryptography.SHA256Managed();
            var result = new System.Text.StringBuilder();
            var data = m_Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(inStr),
                0, System.Text.Encoding.UTF8.GetByteCount(inStr));
            foreach (var b in data)
            {
                result.Append(b.ToString("x2"));
            }

            return result.ToString();
        }

        public static int ConvertPixelsToDp(float pixelValue, Context c)
        {
            // The cast truncates: 100 px at density 3.0 gives 33 dp, not 33.3.
            var dp = (int)(pixelValue / c.Resources.DisplayMetrics.Density);
            return dp;
        }

        public static float ConvertDpToPixels(float dp, Context c)
        {
            // No rounding here; callers that cast truncate, so 15 dp at density 2.625 is 39.375
            // and becomes 39 px.
            var px = dp * c.Resources.DisplayMetrics.Density;
            return px;
        }

        /// <summary>
        /// Decodes an image file shrunk by a whole-number factor taken from its shorter side, so
        /// the result is near the requested box but not always inside it.
        /// </summary>
        public static Bitmap LoadAndResizeBitmap(string fileName, int width, int height)
        {
            // First we get the dimension of the file on disk
            BitmapFactory.Options options = new BitmapFactory.Options { InJustDecodeBounds = true };
            BitmapFactory.DecodeFile(fileName, options);

            // Next we calculate the ratio that we need to resize the image by
            // in order to fit the requested dimensions.
            int outHeight = options.OutHeight;
            int outWidth = options.OutWidth;
            int inSampleSize = 1;

            // Example: a 4000×3000 file asked for at 800×600 is wider than tall, so the factor is
            // 3000 / 600 = 5 and about 800×600 is decoded. Integer division can give 0, and
            // BitmapFactory treats any sample size below 1 as 1.
            if (outHeight > height || outWidth > width)
            {
                inSampleSize = outWidth > outHeight
                                   ? outHeight / height
                                   : outWidth / width;
            }

            // Now we will load the image and have BitmapFactory resize it for us.
            options.InSampleSize = inSampleSize;
            options.InJustDecodeBounds = false;
            // This second pass decodes the pixels, reusing the same options object with
            // bounds-only switched off.
            Bitmap resizedBitmap = BitmapFactory.DecodeFile(fileName, options);

            return resizedBitmap;
        }

        /// <summary>
        /// Get the required settings for image loaders to display
        /// </summary>
        /// <returns></returns>
        public static DisplayImageOptions GetDisplayImageOptions()
        {
            // Shows the same small logo while loading, for an empty URI and on failure. Images are
            // cached in memory and on disk and EXIF rotation is applied. They decode as RGB_565,
            // which uses two bytes per pixel instead of four and has no alpha.
            var options = new DisplayImageOptions.Builder()
                    .ShowImageOnLoading(Resource.Drawable.logo_small)
                    .ShowImageForEmptyUri(Resource.Drawable.logo_small)
                    .ShowImageOnFail(Resource.Drawable.logo_small)
                    .CacheInMemory(true)
                    .CacheOnDisk(true)
                    .ConsiderExifParams(true)
                    .BitmapConfig(Bitmap.Config.Rgb565)
                    .Build();
            return options;
        }

        /// <summary>
        /// Returns the largest power of two that still leaves both halved sides above the request,
        /// so sampling never shrinks a side below what was asked. Example: 4000×3000 for 800×600
        /// halves to 2000×1500. Factors 1 and 2 pass, and 4 gives a width of 500, which is not
        /// above 800. The result is 4, which decodes 1000×750. An image not larger than the request
        /// in either side returns 1.
        /// </summary>
        public static int CalculateInSampleSize(BitmapFactory.Options options, int reqWidth, int reqHeight)
        {
            // Raw height and width of image
            float height = options.OutHeight;
            float width = options.OutWidth;
            double inSampleSize = 1D;

            if (height > reqHeight || width > reqWidth)
            {
                int halfHeight = (int)(height / 2);
                int halfWidth = (int)(width / 2);

                // Calculate the largest inSampleSize value that is a power of 2 and keeps both
                // height and width larger than the requested height and width.
                while ((halfHeight / inSampleSize) > reqHeight
                        && (halfWidth / inSampleSize) > reqWidth)
                {
                    inSampleSize *= 2;
                }
            }


            return (int)inSampleSize;
        }

        /// <summary>
        /// Converts the system display width to dp and back to pixels with the app's metrics,
        /// truncating at each step: 1080 px at density 2.625 gives 411 dp, then 1078 px. Returns 0
        /// if anything throws.
        /// </summary>
        public static int GetScreenWidthPx()
        {
            DisplayMetrics metrics = new DisplayMetrics();
            var screenWidth = 0;
            try
            {
                var displayMetrics = Resources.System.DisplayMetrics;
                screenWidth = (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, (int)(displayMetrics.WidthPixels / displayMetrics.Density), Application.Context.Resources.DisplayMetrics);
            }
            catch (Exception e)
            { }
            return screenWidth;
        }

        /// <summary>
        /// Joins the model name, the SdkInt enum as text and a fixed Android tag into one label.
        /// </summary>
        public static string GetDeviceType()
        {
            return Build.Model + " " + Build.VERSION.SdkInt.ToString() + " (" + "Android" + ")";
        }

        public static void AddVideoThumbAsync(ImageView iv, TextView tv, string fileUrl, Activity activity)
        {
            if (!string.IsNullOrEmpty(fileUrl))
            {
                var path = new Java.IO.File(fileUrl).Path.Split(':')[1];
                var vidImgBm = ThumbnailUtils.CreateVideoThumbnail(path, ThumbnailKind.MicroKind);
                var vidTimeSpan = GetVideoDuration(activity, path);
                // Hours appear only when nonzero: 3725 s shows as 01:02:05 and 75 s as 01:15.
                var vidTimeSpanStr = vidTimeSpan.Hours > 0 ? string.Format("{0:D2}:{1:D2}:{2:D2}", vidTimeSpan.Hours, vidTimeSpan.Minutes, vidTimeSpan.Seconds) : string.Format("{0:D2}:{1:D2}", vidTimeSpan.Minutes, vidTimeSpan.Seconds);
                activity.RunOnUiThread(() =>
                {
                    // A cell tagged with another file has been rebound meanwhile and keeps what it
                    // shows now.
                    if (iv.Tag != null && iv.Tag.ToString() != fileUrl)
                    {
                        return;
                    }
                    using (vidImgBm)
                    {
                        iv.SetImageBitmap(vidImgBm);
                    }
                    if (tv != null)
                    {
                        tv.Text = vidTimeSpanStr;
                    }
                });
            }
        }

        /// <summary>
        /// Finds the external-storage video row whose Data column equals filePath and reads its
        /// Duration in milliseconds, so 90000 gives 1:30. No matching row, a null cursor or any
        /// exception gives TimeSpan.Zero.
        /// </summary>
        public static TimeSpan GetVideoDuration(Context act, string filePath)
        {
            Int64 duration = 0;
            try
            {
                var uri = MediaStore.Video.Media.ExternalContentUri;
                var projection = new[] { MediaStore.Video.VideoColumns.Duration};
                var selection = MediaStore.Video.VideoColumns.Data + "=?";
                var selectionArgs = new[] { filePath };
                var cursor = act.ContentResolver.Query(uri, projection, selection, selectionArgs, null);

                if (cursor != null && cursor.MoveToFirst())
                {
                    duration = cursor.GetLong(0);
                }

                cursor?.Close();
                cursor = null;
            }
            catch (Exception e)
            {
                MasterLogger.LogMsg("Could not get video duration", e);
                duration = 0;
            }

            return TimeSpan.FromMilliseconds(duration);
        }

        /// <summary>
        /// Builds a tab icon as a RelativeLayout holding a square icon of preferredSize dp, tinted
        /// pIconColor. A 15 dp oval badge in the theme's primary color overlaps the icon's upper
        /// right.
        /// </summary>
        public static View SetTabIconView(Context pContext, int pDrawableId, Color pIconColor, long pBadgeNumber = 0, int preferredSize = 20)
        {

            var con = new Android.Widget.LinearLayout.LayoutParams(Android.Views.ViewGroup.LayoutParams.WrapContent, Android.Views.ViewGroup.LayoutParams.WrapContent);
            var imgViewParams = new RelativeLayout.LayoutParams((int)StaticHelper.ConvertDpToPixels(preferredSize, pContext), (int)StaticHelper.ConvertDpToPixels(preferredSize, pContext));
            var badgeViewParams = new RelativeLayout.LayoutParams((int)StaticHelper.ConvertDpToPixels(15, pContext), (int)StaticHelper.ConvertDpToPixels(15, pContext));
            badgeViewParams.AddRule(LayoutRules.AlignParentTop);
            // The badge starts halfway across the icon; preferredSize / 2 is integer division, so
            // 20 gives 10 dp and 15 gives 7 dp.
            badgeViewParams.LeftMargin = (int)StaticHelper.ConvertDpToPixels(preferredSize / 2, pContext);
            var rr = new RelativeLayout(pContext);
            // Lets the badge draw past the layout's bounds instead of being cut off.
            rr.SetClipChildren(false);
            var advTextView = new ThemeTextView(pContext);
            var shape = new GradientDrawable();
            shape.SetColor((int)BookItApp.Theme.PrimaryColor);
            shape.SetShape(ShapeType.Oval);
            advTextView.Background = shape;
            advTextView.SetTextColor(BookItApp.Theme.PrimaryTextColor);
            advTextView.Type = LabelType.SubtitleText;
            advTextView.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(8, pContext));
            advTextView.Gravity = GravityFlags.Center;
            advTextView.ClipToOutline = false;
            // Counts above 99 show only "+" so the text fits the 15 dp circle.
            if (pBadgeNumber > 99)
            {
                advTextView.Text = "+";
            }
            else
            {
                advTextView.Text = pBadgeNumber.ToString();
            }
            advTextView.TextAlignment = TextAlignment.Center;
            var iv = new ImageView(pContext);
            rr.LayoutParameters = con;
            iv.LayoutParameters = imgViewParams;
            advTextView.LayoutParameters = badgeViewParams;

            rr.AddView(iv);
            rr.AddView(advTextView);
            // Gone rather than Invisible, so a zero badge takes no layout space.
            if (pBadgeNumber == 0)
            {
                ((View)advTextView).Visibility = ViewStates.Gone;
            }

            // Mutate gives this icon its own drawable state, so the color filter does not tint
            // other uses of the same resource. SrcIn keeps the icon's shape and paints it solid
            // pIconColor.
            var icon = pContext.GetDrawable(pDrawableId).Mutate();
            icon.SetColorFilter(new PorterDuffColorFilter(pIconColor, PorterDuff.Mode.SrcIn));
            iv.SetImageDrawable(icon);

            return rr;
        }

        public static List<MediaFile> GetAllMedias(HomeActivity act)
        {
            List<MediaFile> files = new List<MediaFile>();

            String[] colsImg = { MediaStore.Images.ImageColumns.Id, MediaStore.Images.ImageColumns.Data, MediaStore.Images.ImageColumns.BucketDisplayName, MediaStore.Images.ImageColumns.DateAdded };
            String[] colsVid = { MediaStore.Video.VideoColumns.Id, MediaStore.Video.VideoColumns.Data, MediaStore.Video.VideoColumns.BucketDisplayName, MediaStore.Video.VideoColumns.DateAdded };
            int mediaTypeImg = 1;
            int mediaTypeVid = 3;
            String prefix = "file://";


            var icursor = act.ContentResolver.Query(MediaStore.Images.Media.ExternalContentUri, colsImg, null, null, MediaStore.Images.ImageColumns.DateAdded + " DESC");
            if ((icursor != null) && icursor.MoveToFirst())
            {
                do
                {
                    long id = icursor.GetLong(0);
                    // Ids are checked against everything gathered so far, images and videos alike;
                    // the first row seen with an id is kept and later rows with it are skipped.
                    if (files.Where(x => x.Id == id).Count() == 0)
                    {
                        var mf = new MediaFile();
                        mf.Id = id;
                        mf.Url = prefix + icursor.GetString(1);
                        mf.Album = ((icursor.GetString(2)));
                        mf.DateAdded = new DateTime(icursor.GetLong(3));
                        mf.MediaType = mediaTypeImg;
                        files.Add(mf);
                    }
                } while (icursor.MoveToNext());
                icursor.Close();
            }

            var icursorInternal = act.ContentResolver.Query(MediaStore.Images.Media.InternalContentUri, colsImg, null, null, MediaStore.Images.ImageColumns.DateAdded + " DESC");
            if ((icursorInternal != null) && icursorInternal.MoveToFirst())
            {
                do
                {
                    long id = icursorInternal.GetLong(0);
                    if (files.Where(x => x.Id == id).Count() == 0)
                    {
                        var mf = new MediaFile();
                        mf.Id = id;
                        mf.Url = prefix + icursorInternal.GetString(1);
                        mf.Album = ((icursorInternal.GetString(2)));
                        mf.DateAdded = new DateTime(icursorInternal.GetLong(3));
                        mf.MediaType = mediaTypeImg;
                        files.Add(mf);
                    }
                } while (icursorInternal.MoveToNext());
                icursorInternal.Close();
            }

            var vcursorInternal = act.ContentResolver.Query(MediaStore.Video.Media.InternalContentUri, colsVid, null, null, MediaStore.Video.VideoColumns.DateAdded + " DESC");
            if ((vcursorInternal != null) && vcursorInternal.MoveToFirst())
            {
                do
                {
                    long id = vcursorInternal.GetLong(0);
                    if (files.Where(x => x.Id == id).Count() == 0)
                    {
                        var mf = new MediaFile();
                        mf.Id = id;
                        mf.Url = prefix + vcursorInternal.GetString(1);
                        mf.Album = ((vcursorInternal.GetString(2)));
                        mf.DateAdded = new DateTime(vcursorInternal.GetLong(3));
                        mf.MediaType = mediaTypeVid;
                        files.Add(mf);
                    }
                } while (vcursorInternal.MoveToNext());
                vcursorInternal.Close();
            }


            var vcursor = act.ContentResolver.Query(MediaStore.Video.Media.ExternalContentUri, colsVid, null, null, MediaStore.Video.VideoColumns.DateAdded + " DESC");
            if ((vcursor != null) && vcursor.MoveToFirst())
            {
                do
                {
                    long id = vcursor.GetLong(0);
                    if (files.Where(x => x.Id == id).Count() == 0)
                    {
                        var mf = new MediaFile();
                        mf.Id = id;
                        mf.Url = prefix + vcursor.GetString(1);
                        mf.Album = ((vcursor.GetString(2)));
                        mf.DateAdded = new DateTime(vcursor.GetLong(3));
                        mf.MediaType = mediaTypeVid;
                        files.Add(mf);
                    }
                } while (vcursor.MoveToNext());
                vcursor.Close();
            }

            // Each query is already sorted, but the four result sets are appended one after
            // another, so this final sort interleaves them by DateAdded.
            return files.OrderByDescending(x => x.DateAdded).ToList();
        }

        public static Java.Util.Calendar GetJavaCalendarForDate(DateTime curDt)
        {
            #region Convert back to Java calendar for consistency
            // Starts from the current instant in the device's default time zone and overwrites
            // year through minute. Seconds and milliseconds therefore keep their values from the
            // moment of the call, and curDt's Kind is ignored.
            Java.Util.Calendar tCalendar = Java.Util.Calendar.GetInstance(Java.Util.TimeZone.Default);
            tCalendar.Set(Java.Util.CalendarField.Year, curDt.Year);
            tCalendar.Set(Java.Util.CalendarField.Month, curDt.Month - 1); //Note: Java Months are Zero indexed.
            tCalendar.Set(Java.Util.CalendarField.DayOfMonth, curDt.Day);
            tCalendar.Set(Java.Util.CalendarField.HourOfDay, curDt.Hour);
            tCalendar.Set(Java.Util.CalendarField.Minute, curDt.Minute);
            #endregion
            return tCalendar;
        }
    }
}
