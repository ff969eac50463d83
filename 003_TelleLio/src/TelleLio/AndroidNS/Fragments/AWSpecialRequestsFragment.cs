/*
 * Collects an optional or required special-request message plus up to RequestPhotosAllowed photos
 * as one page of the booking flow. SetupPage takes its options from the preselected class, or from
 * the service options loaded by GetPrereqData. It sizes two parallel per-slot arrays (preview
 * bitmaps and JPEG bytes) and builds one tappable image slot per allowed photo. Tapping a slot
 * records its 1-based tag, then either launches the camera after the permission requests or opens
 * an image picker. OnActivityResult stores the result at that slot's index. CheckIfAllowNext
 * enables or hides Skip and Submit from the text and photo state. Submit or Skip writes to
 * AWRequestItem and advances the controller; GetNextData then may reserve a quote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.Helpers;
using BookItCore.AppLocalization;
using AndroidX.AppCompat.App;
using Google.Android.Material.BottomSheet;
using Google.Android.Material.Snackbar;
using SharedCore.Enums;
using SharedCore.Helper;
using System.Threading;
using System.Linq;

namespace TelleLio.AndroidNS.fragments
{
    public class AWSpecialRequestsFragment : AWFragment
    {
        /// <summary>
        /// Both the camera capture and the write-permission request use 0, so
        /// OnRequestPermissionsResult treats a write-permission result the same as a
        /// camera-permission result.
        /// </summary>
        const int RESULT_CAPTURE_CAMERA = 0;
        const int RESULT_PREMISSION_WRITE = 0;
        const int RESULT_PICK_IMAGE = 1;

        /// <summary>
        /// Ensures write-storage permission is requested at most once per fragment instance; after
        /// that, StartCameraIntent launches the camera whether or not write access was granted.
        /// </summary>
        bool mDoneRequestWrite;
        Activity mActivity;
        View mLayout;
        ViewGroup mParentContainer;

        ThemeTextView tvInstructions;
        EditText etContentArea;
        LinearLayout llPhotosContainer;
        ThemeTextView tvPhotosContainerTitle;
        LinearLayout llPhotosStack;
        LoadingButton btnSkip;
        LoadingButton btnSubmit;
        /// <summary>
        /// 1-based tag of the slot being filled; OnActivityResult uses tag minus 1 as the index
        /// into the slot views and both arrays.
        /// </summary>
        int mCurrentPickingViewTag;
        Android.Net.Uri mCurrentPicURI;
        /// <summary>
        /// One entry per allowed photo, null until that slot is filled; only non-null entries are
        /// submitted.
        /// </summary>
        byte[][] mPhotoByteData;
        TelleLio.Models.Models.BIServiceSpecialOptions mOptions;
        /// <summary>
        /// Parallel to mPhotoByteData; keeps previews so SetEmptyPhotoViews can redraw filled slots
        /// after the views are rebuilt.
        /// </summary>
        Bitmap[] mSelectedImages;


        /// <summary>
        /// DO NOT DELETE
        /// </summary>
        public AWSpecialRequestsFragment() : base() { }

        /// <summary>
        /// Sets the identifier, controller, activity and default title; SetupPage may later switch
        /// the title when photos are required.
        /// </summary>
        public AWSpecialRequestsFragment(WizardActivity pInstanceActivity) : base(pInstanceActivity)
        {
            Identifier = "AWSpecialRequests";
            AWController = pInstanceActivity;
            this.mActivity = pInstanceActivity;
            WizardTitle = Labels.menu_specialRequest;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            mActivity = Activity;            
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // The view returned is also kept as the Snackbar anchor.
            mLayout = inflater.Inflate(Resource.Layout.fragment_aw_tab_special_request, container, false);
            mParentContainer = container;

            return mLayout;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            // activity and theme are not used below; the theme is read directly from
            // BookItApp.Theme.
            var activity = (AppCompatActivity)Activity;
            var theme = BookItApp.Theme;

            tvInstructions = view.FindViewById<ThemeTextView>(Resource.Id.tvInstructions);
            etContentArea = view.FindViewById<EditText>(Resource.Id.etContentArea);
            llPhotosContainer = view.FindViewById<LinearLayout>(Resource.Id.llPhotosContainer);
            tvPhotosContainerTitle = view.FindViewById<ThemeTextView>(Resource.Id.tvPhotosContainerTitle);
            llPhotosStack = view.FindViewById<LinearLayout>(Resource.Id.llPhotosStack);
            btnSkip = view.FindViewById<LoadingButton>(Resource.Id.btnSkip);
            btnSubmit = view.FindViewById<LoadingButton>(Resource.Id.btnSubmit);

            tvPhotosContainerTitle.Text = Labels.common_attachAPhoto;
            btnSubmit.Text = Labels.common_submitBtn;
            btnSubmit.IsPrimary = true;
            btnSubmit.Click += SubmitDetails;
            btnSkip.Click += SkipDetails;
            btnSkip.Text = Labels.common_skip;

            etContentArea.Hint = Messages.appt_spRequest_placeholder;
            etContentArea.TextSize = BookItApp.Theme.TextFontSize;
            etContentArea.SetTypeface(BookItApp.Theme.TextFont, TypefaceStyle.Normal);
            // The dp font size is converted to pixels and applied with the Px unit, which
            // overrides the TextSize set just above.
            etContentArea.SetTextSize(ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(BookItApp.Theme.TextFontSize, mActivity));
            // Each keystroke re-evaluates which buttons are available; CheckIfAllowNext returns
            // early until mOptions is known.
            etContentArea.TextChanged += (s, e) => { CheckIfAllowNext(); };
            etContentArea.Background = mActivity.GetDrawable(Resource.Drawable.box_theme_input_layout);
            etContentArea.SetPadding(20, 20, 20, 20);
        }

        public override void OnResumeFragment()
        {
            base.OnResumeFragment();
            // Runs on every resume, so options, arrays and slot views are refreshed each time the
            // page is shown again.
            SetupPage();
        }

        void SetupPage()
        {
            // Class options override whatever GetPrereqData set from a service; when there is no
            // class, mOptions must already come from GetPrereqData.
            if(AWController.mPreSelectedClass != null)
            {
                mOptions = AWController.mPreSelectedClass.SpecialOptions;
            }

            WizardTitle = mOptions.IsRequestPhotoRequired ? Labels.menu_requiredDetails : Labels.menu_specialRequest;
            tvInstructions.Type = LabelType.SubtitleText;
            tvInstructions.Text = mOptions.SpecialRequestsInstructions;

            // The arrays are reallocated only when the allowed count changes, which keeps earlier
            // picks across resumes; a changed count discards them.
            if (mPhotoByteData == null || mOptions.RequestPhotosAllowed != mPhotoByteData.Count())
                mPhotoByteData = new byte[mOptions.RequestPhotosAllowed][];


            if (mSelectedImages == null || mOptions.RequestPhotosAllowed != mSelectedImages.Count())
                mSelectedImages = new Bitmap[mOptions.RequestPhotosAllowed];

            if (mOptions.RequestPhotosAllowed > 0)
            {
                llPhotosContainer.Visibility = ViewStates.Visible;
            }
            else
            {
                llPhotosContainer.Visibility = ViewStates.Gone;
            }

            SetEmptyPhotoViews();
            CheckIfAllowNext();
        }

        void SetEmptyPhotoViews()
        {
            // Slots are rebuilt from scratch each time, so this must clear the old views first to
            // avoid duplicate slots.
            if (llPhotosStack.ChildCount > 0)
                llPhotosStack.RemoveAllViews();

            for (var i = 1; i <= mOptions.RequestPhotosAllowed; i++)
            {
                var img = new ImageView(mActivity);
                // -1 for both sizes is MatchParent; with weight 1 each slot takes an equal share
                // of the row, so 3 allowed photos get a third each.
                var layoutParams = new LinearLayout.LayoutParams(-1, -1);
                layoutParams.SetMargins(5, 0, 5, 0);

                layoutParams.Weight = (float)1;
                img.LayoutParameters = layoutParams;
                img.Background = mActivity.GetDrawable(Resource.Drawable.box_theme_dashed);
                img.SetImageDrawable(mActivity.GetDrawable(Resource.Drawable.addphoto));
                img.SetScaleType(ImageView.ScaleType.Center);

                // Tags run from 1 to RequestPhotosAllowed, matching the order in which the slots
                // are added, so tag minus 1 is both the child index and the array index.
                img.Tag = i;
                img.Enabled = true;
                img.Clickable = true;
                // The slot itself is passed as sender, which SetRequestPhoto reads the tag from.
                img.Click += (s, e) => { SetRequestPhoto(img, null); };

                // ElementAtOrDefault tolerates a short array; a stored bitmap replaces the
                // add-photo placeholder.
                if (mSelectedImages != null && mSelectedImages.ElementAtOrDefault(i - 1) != null)
                    img.SetImageBitmap(mSelectedImages.ElementAt(i - 1));

                llPhotosStack.AddView(img);
            }

        }

        void SetRequestPhoto(Object sender, EventArgs e)
        {
            // Recorded before the dialog opens because the camera and the picker return later
            // through OnActivityResult, which has no other way to know the slot.
            mCurrentPickingViewTag = (int)(sender as ImageView).Tag;

            var alert = new Android.App.AlertDialog.Builder(mActivity).Create();

            alert.SetTitle(Labels.common_sendAPhoto);
            alert.SetMessage(Labels.common_selectAnOption);

            alert.SetButton(Labels.common_takeAPhoto, (c, ev) =>
            {
                // With camera permission, StartCameraIntent runs at once; otherwise the permission
                // result later reaches OnRequestPermissionsResult, which continues the flow.
                bool permitted = ContextCompat.CheckSelfPermission(mActivity, Manifest.Permission.Camera) == Permission.Granted;

                if (permitted)
                {
                    StartCameraIntent();
                }
                else
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(mActivity, Android.Manifest.Permission.Camera))
                    {
                        // Indefinite Snackbar anchored to the page root, shown when Android
                        // indicates a rationale should be shown; the request is made only after OK
                        // is tapped.
                        Snackbar.Make(mLayout, Messages.permission_camera_specialRequest,
                                        Snackbar.LengthIndefinite).SetAction(Labels.common_ok,
                                delegate
                                {
                                    RequestPermissions(new string[] { Android.Manifest.Permission.Camera },
                                            RESULT_CAPTURE_CAMERA);
                                }).Show();
                    }
                    else
                    {
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, RESULT_CAPTURE_CAMERA);
                    }
                }
            });

            alert.SetButton2(Labels.common_sendFromLibrary, (c, ev) =>
            {
                Intent intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                // Uses RESULT_PICK_IMAGE, but OnActivityResult treats any code other than the
                // camera code as a gallery pick.
                StartActivityForResult(Intent.CreateChooser(intent, Labels.common_sendFromLibrary), RESULT_PICK_IMAGE);
            });

            alert.SetButton3(Labels.common_cancelBtn, (c, ev) =>
            {
            });

            alert.Show();
        }

        public void StartCameraIntent()
        {
            try
            {
                var permittedWrite = ContextCompat.CheckSelfPermission(mActivity,
                   Manifest.Permission.WriteExternalStorage) == Permission.Granted;


                // The first time without write permission this only makes the request and returns;
                // the camera starts from a later call.
                if (!permittedWrite && !mDoneRequestWrite)
                {
                    mDoneRequestWrite = true;
                    RequestPermissions(new String[] { Android.Manifest.Permission.WriteExternalStorage },
                        RESULT_PREMISSION_WRITE);
                }
                else
                {

                    Intent intent = new Intent(MediaStore.ActionImageCapture);

                    // Creates a unique .png file under a BookIt folder in the app's external files
                    // directory; Mkdir simply fails if the folder already exists.
                    Java.IO.File appCacheFolder = new Java.IO.File(mActivity.GetExternalFilesDir(null),
                        "BookIt");

                    appCacheFolder.Mkdir();

                    Java.IO.File file = new Java.IO.File(appCacheFolder, System.Guid.NewGuid().ToString() + ".png");
                    file.CreateNewFile();

                    mCurrentPicURI = Android.Net.Uri.FromFile(file);


                    Android.Net.Uri photoURI = FileProvider.GetUriForFile(mActivity, mActivity.PackageName + ".FileProvider",
                        file);

                    intent.PutExtra(MediaStore.ExtraOutput, photoURI);

                    // On API 19 and below, write access to the URI is granted to every activity
                    // that can handle the capture intent; newer versions use the intent flag
                    // instead.
                    if ((int)Build.VERSION.SdkInt <= 19)
                    {
                        var resInfoList = Context.PackageManager.QueryIntentActivities(intent,
                            PackageInfoFlags.MatchDefaultOnly);

                        foreach (var resolveInfo in resInfoList)
                        {
                            var packageName = resolveInfo.ActivityInfo.PackageName;
                            Context.GrantUriPermission(packageName, photoURI, ActivityFlags.GrantWriteUriPermission);
                        }
                    }
                    else
                    {
                        intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                    }


                    StartActivityForResult(intent, RESULT_CAPTURE_CAMERA);
                }
            }
            catch (Exception ex)
            {
                // Any failure while preparing the capture is logged, and the user is offered the
                // app's system settings page to change permissions.
                MasterLogger.LogMsg(ex);
                mActivity.Alert(Labels.common_could_not_start_camera, Messages.common_allow_camera_storage_permission, ()=>
                {
                    mActivity.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                        Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));
                });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions,
                   [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Acts only on a single granted result with code 0, which covers both the camera and
            // the write request, since they share that code.
            if (grantResults.Length == 1 && grantResults[0] == Permission.Granted
                   && requestCode == RESULT_CAPTURE_CAMERA)
            {
                var permittedWrite = ContextCompat.CheckSelfPermission(mActivity,
                   Manifest.Permission.WriteExternalStorage) == Permission.Granted;

                if (permittedWrite)
                {
                    StartCameraIntent();
                }
                else
                {
                    // If write was already asked once and still denied, nothing happens and the
                    // user must tap the slot again.
                    if (!mDoneRequestWrite)
                    {
                        mDoneRequestWrite = true;
                        RequestPermissions(new String[] { Android.Manifest.Permission.WriteExternalStorage },
                                    RESULT_PREMISSION_WRITE);
                    }
                }
            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            try
            {
                // Cancelled or failed results store nothing, but CheckIfAllowNext below still
                // runs.
                if (resultCode == (int)Result.Ok)
                {
                    if (requestCode == RESULT_CAPTURE_CAMERA)
                    {
                        var height = Resources.DisplayMetrics.HeightPixels;
                        var width = Resources.DisplayMetrics.WidthPixels;

                        // The captured file is decoded at most at screen size; this same bitmap is
                        // the preview, the stored image and the source of the JPEG bytes.
                        var bmp = StaticHelper.LoadAndResizeBitmap(mCurrentPicURI.Path, width, height);
                        {
                            var img = (ImageView)llPhotosStack.GetChildAt(mCurrentPickingViewTag - 1);

                            img.SetScaleType(ImageView.ScaleType.CenterCrop);
                            img.SetImageBitmap(bmp);

                            byte[] byteData;

                            using (var stream = new MemoryStream())
                            {
                                // Compressed as JPEG at quality 50, so the stored bytes are JPEG
                                // even though the capture file is named .png.
                                bmp.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                byteData = stream.ToArray();
                            }

                            // The bitmap is kept so the preview can be restored when the slots
                            // are rebuilt. The gallery branch does the same.
                            mSelectedImages[mCurrentPickingViewTag - 1] = bmp;
                            mPhotoByteData[mCurrentPickingViewTag - 1] = byteData;
                        }
                    }
                    else
                    {
                        // The picked content URI is opened through the content resolver; the
                        // full-size decoded bitmap is compressed and stored, while only the
                        // preview is scaled to screen size.
                        var selectedImage = data.Data;
                        using (var imageOrginal = Application.Context.ContentResolver.OpenInputStream(selectedImage))
                        {
                            var bitmap = BitmapFactory.DecodeStream(imageOrginal);
                            {
                                byte[] byteData;

                                using (var stream = new MemoryStream())
                                {
                                    bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, stream);
                                    byteData = stream.ToArray();
                                }

                                var img = (ImageView)llPhotosStack.GetChildAt(mCurrentPickingViewTag - 1);
                                img.SetScaleType(ImageView.ScaleType.CenterCrop);

                                var height = Resources.DisplayMetrics.HeightPixels;
                                var width = Resources.DisplayMetrics.WidthPixels;
                                img.SetImageBitmap(ImageHelper.ScaleDownBitmap(bitmap, width, height));

                                mSelectedImages[mCurrentPickingViewTag - 1] = bitmap;
                                mPhotoByteData[mCurrentPickingViewTag - 1] = byteData;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors during decoding or storing are only written to the console; the slot
                // keeps its previous state.
                Console.WriteLine(ex);
            }

            CheckIfAllowNext();
        }

        void SkipDetails(object sender, EventArgs e)
        {
            btnSkip.ShowLoading();
            // Skipping clears the message and photos but leaves SpecialAdminInstructions as it
            // was.
            AWRequestItem.SpecialRequestMessage = "";
            AWRequestItem.SpecialRequestPhotos = new List<byte[]>();
            AWController.GoNext();
            btnSkip.HideLoading();
        }

        void SubmitDetails(object sender, EventArgs e)
        {
            btnSubmit.ShowLoading();
            // The admin instructions shown on this page are sent along with the user's text.
            AWRequestItem.SpecialAdminInstructions = mOptions.SpecialRequestsInstructions;
            AWRequestItem.SpecialRequestMessage = etContentArea.Text;

            // The photo list is built on a thread pool thread; GoNext and hiding the spinner are
            // posted back to the UI thread.
            ThreadPool.QueueUserWorkItem(async state =>
            {
                AWRequestItem.SpecialRequestPhotos = new List<byte[]>();

                // Empty slots are dropped while order is kept: with slots [A, null, C] the request
                // gets [A, C].
                foreach (var bt in mPhotoByteData)
                    if (bt != null)
                        AWRequestItem.SpecialRequestPhotos.Add(bt);

                mActivity.RunOnUiThread(() =>
                {
                    AWController.GoNext();
                    btnSubmit.HideLoading();
                });
            });
        }

        void CheckIfAllowNext()
        {
            if (mOptions == null)
                return;

            // Despite its name, this is true while fewer slots are filled than allowed, and it
            // stays true when the array is null.
            bool gotPhotos = true;

            if(mPhotoByteData != null)
                gotPhotos = mPhotoByteData.Where(x => x != null).ToList().Count < mOptions.RequestPhotosAllowed;

            // Incomplete means no text and not every slot filled; for example 2 allowed, 1 photo
            // and empty text gives true.
            var incompleteData = string.IsNullOrEmpty(etContentArea.Text) && gotPhotos;

            // When photos are required, Skip is hidden and Submit is enabled only when every slot
            // is filled, whatever the text; with 2 allowed, 1 photo and some text, Submit stays
            // disabled.
            if (mOptions.IsRequestPhotoRequired && incompleteData)
            {
                btnSkip.Visibility = ViewStates.Gone;
                btnSubmit.DisableButton();
            }
            else if(mOptions.IsRequestPhotoRequired && gotPhotos)
            {
                btnSkip.Visibility = ViewStates.Gone;
                btnSubmit.DisableButton();
            }else if(mOptions.IsRequestPhotoRequired && !gotPhotos)
            {
                btnSkip.Visibility = ViewStates.Gone;
                btnSubmit.EnableButton();
            }else if(!mOptions.IsRequestPhotoRequired && incompleteData)
            {
                btnSkip.Visibility = ViewStates.Visible;
                btnSkip.EnableButton();
                btnSubmit.DisableButton();
            }else if(!mOptions.IsRequestPhotoRequired && !incompleteData)
            {
                btnSkip.Visibility = ViewStates.Visible;
                btnSkip.EnableButton();
                btnSubmit.EnableButton();
            }
        }

        public override bool ShouldShowPage()
        {
            bool ret = false;
            // A service takes precedence; the preselected class is consulted only when there is no
            // service.
            if (AWController.mService != null)
            {
                if (AWController.mService.SpecialOptions.AllowSpecialRequests)
                {
                    ret = true;
                }
            }
            else if (AWController.mPreSelectedClass != null)
            {
                if (AWController.mPreSelectedClass.SpecialOptions.AllowSpecialRequests)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Only service options are loaded here; class options are taken in SetupPage.
        /// </summary>
        public override async Task GetPrereqData()
        {
            if (AWController.mService != null)
            {
                mOptions = AWController.mService.SpecialOptions;                
            }
        }

        public override async Task GetNextData()
        {
            // Runs when this page applies and the flow is not in the CreateAddServiceAppointment
            // state; package and coupon selections are cleared before the quote is reserved.
            if (ShouldShowPage() && AWController.mState != AWStates.CreateAddServiceAppointment)
            {
                AWRequestItem.PackageId = null;
                AWRequestItem.PackagePurchaseId = null;
                AWRequestItem.CouponId = null;
                await AWController.ReserveQuote(AWRequestItem, true);
            }
        }
    }

}
