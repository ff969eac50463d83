/*
 * Shows a tabbed picker for choosing what to upload: media from the device gallery, a saved upload
 * draft, a photo or video taken with the camera, or a text-only entry. Each completed choice
 * serializes a BIUploadDraft into a Bundle under "draft" and asks HomeActivity to show the Upload
 * page. OnViewCreated wires the views and builds the tabs, and both OnResume and every tab switch
 * run TabChanged, which acts on the current tab index. On the gallery path, GetGalleryItems loads
 * media, drafts and album names, and GetDeviceFiles filters by album and fills both grids.
 * filteredMedia and position are shared by the grid tap, the preview and the Next button, while
 * the camera paths go through permission requests and come back through OnActivityResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using AndroidX.Core.Content;
using AndroidX.Core.View.InputMethod;
using AndroidX.Fragment.App;
using TelleLio.AndroidNS.Adapters;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.Helpers;
using Java.IO;
using File = Java.IO.File;
using Newtonsoft.Json;
using SharedCore.Domain;
using SharedCore.Helpers;

namespace TelleLio.AndroidNS.fragments
{
	public class AdminUploadPopup : Android.App.Fragment
    {
        /// <summary>
        /// mediaFiles holds every device item loaded by GetGalleryItems. filteredMedia is either
        /// that same list (album filter 0) or a filtered copy, and it is the list the gallery grid,
        /// the preview and the Next button index into.
        /// </summary>
        List<MediaFile> mediaFiles = new List<MediaFile>(), filteredMedia = new List<MediaFile>();
        List<BIUploadDraft> drafts = new List<BIUploadDraft>();
        List<string> albums = new List<string>();
        /// <summary>
        /// Index into filteredMedia of the last tapped item; GetDeviceFiles resets it to 0 each
        /// time the album filter is applied.
        /// </summary>
        int position = 0;
        VideoView videoView;
        MediaController mediaController;
        GridView gvGalleryPhotos = null, gvDrafts = null;
        TabHost tabHost;
        Spinner spnAlbums;

        /// <summary>
        /// Request codes that tell the two camera results and the two permission requests apart;
        /// they only need to differ from each other.
        /// </summary>
        const int INT_TAKE_PHOTO = 111;
        const int INT_TAKE_VIDEO = 222;
        const int INT_PERM_CAM = 333;
        const int INT_PERM_VID = 444;

        Android.Net.Uri pictureUri;

        public AdminUploadPopup() { }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Both grid adapters are dropped and playback paused here. OnResume then runs TabChanged,
        /// which rebuilds the adapters on the gallery tab and re-runs the capture request on a
        /// camera tab.
        /// </summary>
        public override void OnPause()
        {
            gvGalleryPhotos.Adapter = null;
            gvDrafts.Adapter = null;
            if (videoView.CanPause())
                videoView.Pause();
            base.OnPause();
        }

        public override void OnResume()
        {
            base.OnResume();
            TabChanged();
        }

        public override Android.Views.View OnCreateView(Android.Views.LayoutInflater inflater, Android.Views.ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // Wrapping the activity in AppDialogTheme makes the inflated layout take that theme
            // rather than the host activity's theme.
            var context = new Android.Views.ContextThemeWrapper(Activity, Resource.Style.AppDialogTheme); ;
            var localInflater = inflater.CloneInContext(context);

            // Inflate the layout for this fragment
            return localInflater.Inflate(Resource.Layout.fragment_uploadPopup, container, false);
        }

        /// <summary>
        /// The Home and Save handlers cast Activity to HomeActivity, so this fragment works only
        /// when hosted there. Save sends HomeActivity to the UploadPopup page.
        /// </summary>
        public override void OnViewCreated(Android.Views.View view, Bundle savedInstanceState)
        {
            gvGalleryPhotos = view.FindViewById<GridView>(Resource.Id.gvGalleryPhotos);
            gvGalleryPhotos.ItemClick += GvGalleryPhotos_ItemClick;
            gvDrafts = view.FindViewById<GridView>(Resource.Id.gvDrafts);
            gvDrafts.ItemClick += GvDrafts_ItemClick;

            videoView = View.FindViewById<VideoView>(Resource.Id.videoView1);
            mediaController = new Android.Widget.MediaController(Activity);
            mediaController.SetAnchorView(videoView);

            spnAlbums = View.FindViewById<Spinner>(Resource.Id.spnAlbums);
            spnAlbums.ItemSelected += SpnAlbums_ItemSelected;

            view.FindViewById<TextView>(Resource.Id.tvDialogNext).Click += TvDialogNext_Click;
            view.FindViewById<TextView>(Resource.Id.tvDgHome).Click += ((HomeActivity)Activity).IvMenuLogo_Click;
            view.FindViewById<TextView>(Resource.Id.tvDgSave).Click += (sender, ea) =>
            {
                ((HomeActivity)Activity).SetCurrentPage((int)PageType.UploadPopup, null);
            };

            // SetUpTabs must come after the lookups above, because the TabChanged work it triggers
            // uses the grids, the spinner and the video view.
            SetUpTabs();
        }

        /// <summary>
        /// Gives the parent containers of both grids weight 0.5 with height 0, so their
        /// LinearLayout splits the shared height evenly.
        /// </summary>
        private void ResetGridViews() 
        {
            ((Android.Views.View)gvGalleryPhotos.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                0,
                0.5f
            );
            ((Android.Views.View)gvDrafts.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                ViewGroup.LayoutParams.MatchParent,
                0,
                0.5f
            );
        }

        /// <summary>
        /// Weights 0.5 and 1.5 give the drafts container three quarters of the shared height (1.5
        /// of 2.0).
        /// </summary>
        private void GvDraftsActive(object sender, AbsListView.ScrollEventArgs e)
        {
            ((Android.Views.View)gvGalleryPhotos.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,
                    0.5f
                );
            ((Android.Views.View)gvDrafts.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,
                    1.5f
                );
        }

        /// <summary>
        /// This is the reverse of GvDraftsActive: the gallery container gets weight 1.5, which is
        /// three quarters of the height.
        /// </summary>
        private void GvGalleryActive(object sender, AbsListView.ScrollEventArgs e)
        {
            ((Android.Views.View)gvGalleryPhotos.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,
                    1.5f
                );
            ((Android.Views.View)gvDrafts.Parent).LayoutParameters = new LinearLayout.LayoutParams(
                    ViewGroup.LayoutParams.MatchParent,
                    0,
                    0.5f
                );
        }

        /// <summary>
        /// e.Position indexes drafts in the same order the drafts adapter was given them, and the
        /// whole stored draft is passed on unchanged.
        /// </summary>
        private void GvDrafts_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ResetGridViews();

            if (drafts != null && drafts.Count() > 0)
            {
                var draft = drafts[e.Position];

                var homeActivity = (HomeActivity)Activity;
                var bundle = new Bundle();
                bundle.PutString("draft", JsonConvert.SerializeObject(draft));
                homeActivity.SetCurrentPage((int)PageType.Upload, bundle);
            }
        }

        private void SpnAlbums_ItemSelected(object sender, AdapterView.ItemSelectedEventArgs e)
        {
            GetDeviceFiles(e.Position);
        }

        private void ProcessMedia(bool isVideo, Android.Net.Uri fileUrl)
        {
            var draft = new BIUploadDraft();
            draft.FileUrl = fileUrl.Path.Contains(":") ? fileUrl.Path : "file://" + fileUrl.Path;
            draft.MediaType = isVideo ? (int)Constants.MediaTypes.Vid : (int)Constants.MediaTypes.Pic;

            var homeActivity = (HomeActivity)Activity;
            var bundle = new Bundle();
            bundle.PutString("draft", JsonConvert.SerializeObject(draft));
            homeActivity.SetCurrentPage((int)PageType.Upload, bundle);
        }

        private void TvDialogNext_Click(object sender, EventArgs e)
        {
            // Sends the item with its own MediaType; position comes from the last tap or is 0
            // after a filter change.
            if (filteredMedia.Count() > 0)
                ProcessMedia(filteredMedia[position].MediaType != (int)Constants.MediaTypes.Pic, Android.Net.Uri.FromFile(new File(filteredMedia[position].Url)));
        }

        /// <summary>
        /// The position is stored only after the preview loads, so Next sends the item the user
        /// last tapped.
        /// </summary>
        private void GvGalleryPhotos_ItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            ResetGridViews();
            LoadMediaByPosition(e.Position);
            this.position = e.Position;
        }

        /// <summary>
        /// Pictures hide the video view and fetch their bytes through GetImageBitmapFromUrl. Videos
        /// show the view, attach the shared controller, set the path and start through
        /// VideoView_Prepared. Any other MediaType changes nothing, and pos must be within
        /// filteredMedia.
        /// </summary>
        private void LoadMediaByPosition(int pos) 
        {
            if (filteredMedia.Count() > 0)
            {
                var media = filteredMedia[pos];

                if (media.MediaType == (int)Constants.MediaTypes.Pic)
                {
                    videoView.Visibility = ViewStates.Gone;
                    GetImageBitmapFromUrl(media.Url);
                }
                else if (media.MediaType == (int)Constants.MediaTypes.Vid)
                {
                    videoView.Visibility = ViewStates.Visible;
                    // Set Media Controller on Video View  
                    videoView.SetMediaController(mediaController);
                    // Set Video View Path  
                    videoView.SetVideoPath(media.Url);
                    videoView.RequestFocus();
                    // Video View Prepared  
                    videoView.Prepared += VideoView_Prepared;
                }
            }
        }

        /// <summary>
        /// Downloads the whole resource synchronously on the calling thread and decodes it. Returns
        /// null when no bytes arrive.
        /// </summary>
        private Android.Graphics.Bitmap GetImageBitmapFromUrl(string url)
        {
            Android.Graphics.Bitmap imageBitmap = null;
            using (var webClient = new WebClient())
            {
                var imageBytes = webClient.DownloadData(url);
                if (imageBytes != null && imageBytes.Length > 0)
                {
                    imageBitmap = Android.Graphics.BitmapFactory.DecodeByteArray(imageBytes, 0, imageBytes.Length);
                }
            }
            return imageBitmap;
        }

        private void VideoView_Prepared(object sender, EventArgs e)
        {
            videoView.Start();
        }

        /// <summary>
        /// Sends the given URI on as a picture draft.
        /// </summary>
        private void SavedImage(Android.Net.Uri path)
        {
            ProcessMedia(false, path);
        }

        /// <summary>
        /// Builds a file URI for a new GUID-named .png inside the app-private directory
        /// "PrivateImgDir", which Android's GetDir creates if it does not exist.
        /// </summary>
        private Android.Net.Uri GetSaveUri()
        {
            return Android.Net.Uri.FromFile(new File(
                new ContextWrapper(Activity.ApplicationContext).
                    GetDir("PrivateImgDir", FileCreationMode.Private),
                    $"{Guid.NewGuid().ToString()}.png"
                )
            );
        }

        /// <summary>
        /// albums[0] is the "all images" label, so filter 0 reuses mediaFiles itself and any other
        /// index keeps items whose Album equals that name. For example, with albums ["All",
        /// "Camera", "Screenshots"], filterPos 2 keeps only "Screenshots" items. The drafts grid
        /// gets an adapter only when drafts exist; otherwise its EmptyView label shows. The method
        /// needs albums to be filled first.
        /// </summary>
        private void GetDeviceFiles(int filterPos)
        {
            var album = albums[filterPos];
            filteredMedia = filterPos == 0 ? mediaFiles : mediaFiles.Where(x => x.Album.Equals(album)).ToList();
            var galleryAdapter = new UploadGalleryAdapter(filteredMedia, null, (HomeActivity)Activity);
            gvGalleryPhotos.Adapter = galleryAdapter;
            // setting adapter to fetch data from drafts databste bookitdb.db3
            var tv = View.FindViewById<TextView>(Resource.Id.tv_uploadDrafts);
            gvDrafts.EmptyView = tv;
            if (drafts != null && drafts.Count > 0)
            {
                var draftAdapter = new UploadGalleryAdapter(null, drafts, (HomeActivity)Activity);
                gvDrafts.Adapter = draftAdapter;
            }

            position = 0;
            LoadMediaByPosition(0);
        }

        /// <summary>
        /// Adds six tabs in a fixed order: gallery, drafts, import, camera photo, camera video,
        /// text. TabChanged switches on these indexes, so reordering the tabs here changes which
        /// action each tab runs.
        /// </summary>
        private void SetUpTabs()
        {
            tabHost = (TabHost) View.FindViewById(Resource.Id.tabHost);
            tabHost.Setup();

            var gallery = GetString(Resource.String.common_gallery);
            TabHost.TabSpec tab1 = tabHost.NewTabSpec(gallery);
            tab1.SetContent(Resource.Id.tab1);
            tab1.SetIndicator(gallery);
            tabHost.AddTab(tab1);

            var drafts = GetString(Resource.String.drafts);
            TabHost.TabSpec tab2 = tabHost.NewTabSpec(drafts);
            tab2.SetContent(Resource.Id.tab2);
            tab2.SetIndicator(drafts);
            tabHost.AddTab(tab2);

            var importVal = GetString(Resource.String.import);
            TabHost.TabSpec tab3 = tabHost.NewTabSpec(importVal);
            tab3.SetContent(Resource.Id.tab3);
            tab3.SetIndicator(importVal);
            tabHost.AddTab(tab3);

            var camPhoto = GetString(Resource.String.camPhoto);
            TabHost.TabSpec tab4 = tabHost.NewTabSpec(camPhoto);
            tab4.SetContent(Resource.Id.tab4);
            tab4.SetIndicator(camPhoto);
            tabHost.AddTab(tab4);

            var camVideo = GetString(Resource.String.camVideo);
            TabHost.TabSpec tab5 = tabHost.NewTabSpec(camVideo);
            tab5.SetContent(Resource.Id.tab5);
            tab5.SetIndicator(camVideo);
            tabHost.AddTab(tab5);

            var text = GetString(Resource.String.text);
            TabHost.TabSpec tab6 = tabHost.NewTabSpec(text);
            tab6.SetContent(Resource.Id.tab6);
            tab6.SetIndicator(text);
            tabHost.AddTab(tab6);

            // The same text size of 8 (TextView's default sp units) is set on the title of each of
            // the six indicators.
            float size = 8f;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(0).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(1).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(2).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(3).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(4).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;
            ((ViewGroup)tabHost.TabWidget).GetChildAt(5).FindViewById<TextView>(Android.Resource.Id.Title).TextSize = size;

            tabHost.TabChanged += (sender, ea) => {
                TabChanged();
            };
        }
        /// <summary>
        /// Index 0 reloads the gallery. Indexes 1, 3 and 4 run GetPhotoItems and index 2 runs
        /// GetVideoItems. Index 5 sends an empty draft of type NA to the Upload page.
        /// </summary>
        private void TabChanged() 
        {
            var l01 = View.FindViewById<LinearLayout>(Resource.Id.tab1);
            var l02 = View.FindViewById<LinearLayout>(Resource.Id.tab2);
            var l03 = View.FindViewById<LinearLayout>(Resource.Id.tab3);
            var l04 = View.FindViewById<LinearLayout>(Resource.Id.tab4);
            var l05 = View.FindViewById<LinearLayout>(Resource.Id.tab5);
            var l06 = View.FindViewById<LinearLayout>(Resource.Id.tab6);

            var layouts = new List<LinearLayout>() { l01, l02, l03, l04, l05, l06 };

            switch (tabHost.CurrentTab)
            {
                case 0:
                    GetGalleryItems();
                    break;
                case 1:
                    GetPhotoItems();
                    break;
                case 2:
                    GetVideoItems();
                    break;
                case 3:
                    GetPhotoItems();
                    break;
                case 4:
                    GetPhotoItems();
                    break;
                case 5:
                    var draft = new BIUploadDraft();
                    draft.MediaType = (int)Constants.MediaTypes.NA;

                    var homeActivity = (HomeActivity)Activity;
                    var bundle = new Bundle();
                    bundle.PutString("draft", JsonConvert.SerializeObject(draft));
                    homeActivity.SetCurrentPage((int)PageType.Upload, bundle);
                    break;
            }
        }

        /// <summary>
        /// Shows a loading dialog, reads device media, awaits all stored drafts, then rebuilds the
        /// album list. The list is the "all images" label followed by the distinct album names in
        /// sorted order; for example, albums b, a, b give [label, a, b]. The dialog is dismissed
        /// only after GetDeviceFiles has run for the spinner's current position.
        /// </summary>
        public async void GetGalleryItems() 
        {
            var progress = StaticHelper.GetLoadingDialog(Context);
            mediaFiles = StaticHelper.GetAllMedias((HomeActivity)Activity);
            drafts = await (await SharedCore.DataServices.Implementation.BIUploadDraftService.NewService()).GetAll();
            albums = new List<string>();
            albums.Add(GetString(Resource.String.common_allImages));
            albums.AddRange(mediaFiles.Select(x => x.Album).Distinct().ToList().OrderBy(x => x).ToList());
            spnAlbums.Adapter = new ArrayAdapter<string>(Activity, Android.Resource.Layout.SimpleDropDownItem1Line, albums);

            GetDeviceFiles(spnAlbums.SelectedItemPosition);

            progress.Dismiss();
        }

        /// <summary>
        /// When the device has no camera, only a toast is shown. A missing permission is requested
        /// with INT_PERM_CAM, and its result handler calls this method again. With the permission
        /// granted, the camera opens.
        /// </summary>
        public void GetPhotoItems()
        {
            if (Activity.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera))
            {
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                    RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, INT_PERM_CAM);
                else
                    OpenCameraForPhoto();
            }
            else
                Toast.MakeText(Activity, Resource.String.common_noSysCam, ToastLength.Short).Show();
        }

        private void OpenCameraForPhoto()
        {
            var camIntent = new Intent(MediaStore.ActionImageCapture);
            File cameraFolder = new File(Android.OS.Environment.ExternalStorageDirectory.AbsolutePath, $"BookIt");
            cameraFolder.Mkdir();
            File photo = new File(cameraFolder, $"{Guid.NewGuid().ToString()}.png");
            photo.CreateNewFile();
            pictureUri = Android.Net.Uri.FromFile(photo);
            Android.Net.Uri uri = FileProvider.GetUriForFile(Activity, Activity.PackageName + ".FileProvider", photo);
            camIntent.PutExtra(MediaStore.ExtraOutput, uri);
            if ((int)Build.VERSION.SdkInt <= 19)  //has to an int for some reason to check for less than or equal to 19, rather than (Build.VERSION_CODES.KITKAT)
            {
                var resInfoList = Context.PackageManager.QueryIntentActivities(camIntent, Android.Content.PM.PackageInfoFlags.MatchDefaultOnly);
                foreach (Android.Content.PM.ResolveInfo resolveInfo in resInfoList)
                {
                    String packageName = resolveInfo.ActivityInfo.PackageName;
                    Context.GrantUriPermission(packageName, uri, ActivityFlags.GrantWriteUriPermission);
                }
            }
            else
                camIntent.AddFlags(ActivityFlags.GrantWriteUriPermission);

            if (camIntent.ResolveActivity(Activity.PackageManager) != null)
                StartActivityForResult(camIntent, INT_TAKE_PHOTO);
        }

        /// <summary>
        /// No output file is given here, so the camera app picks the location and returns the
        /// result URI in data.Data.
        /// </summary>
        private void OpenCameraForVideo()
        {
            var camIntent = new Intent(MediaStore.ActionVideoCapture);
            if (camIntent.ResolveActivity(Activity.PackageManager) != null)
            {
                StartActivityForResult(camIntent, INT_TAKE_VIDEO);
            }
        }

        /// <summary>
        /// Each grant re-enters this method through OnRequestPermissionsResult, so permissions are
        /// asked for one at a time. For example, if neither is granted, RecordAudio is requested;
        /// once it is granted, Camera is requested; once that is granted, the camera opens.
        /// </summary>
        public void GetVideoItems()
        {
            if (Activity.PackageManager.HasSystemFeature(Android.Content.PM.PackageManager.FeatureCamera))
            {
                // The camera opens only when both permissions are granted; record audio is asked
                // for first.
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.RecordAudio) != Android.Content.PM.Permission.Granted ||
                    ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.Camera) != Android.Content.PM.Permission.Granted)
                {
                    if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.RecordAudio) != Android.Content.PM.Permission.Granted)
                        RequestPermissions(new string[] { Android.Manifest.Permission.RecordAudio }, INT_PERM_VID);
                    else
                        RequestPermissions(new string[] { Android.Manifest.Permission.Camera }, INT_PERM_VID);
                }
                else
                    OpenCameraForVideo();
            }
            else
                Toast.MakeText(Activity, Resource.String.common_noSysCam, ToastLength.Short).Show();
        }

        /// <summary>
        /// A successful photo is sent using pictureUri. A successful video's content URI is queried
        /// for its Data column, which holds a file path; that path is parsed and sent as video, and
        /// nothing happens if the cursor has no row. A cancelled or failed capture of either kind
        /// moves to the gallery tab and reloads it.
        /// </summary>
        public override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            if (requestCode == INT_TAKE_PHOTO)
            {
                if (resultCode == Result.Ok)
                {
                    ProcessMedia(false, pictureUri);
                }
                else
                {
                    tabHost.CurrentTab = 0;
                    TabChanged();
                }
            }
            else if (requestCode == INT_TAKE_VIDEO)
            {
                if (resultCode == Result.Ok)
                {
                    var uri = data.Data;
                    string[] projection = { MediaStore.Images.ImageColumns.Data };
                    var cursor = Context.ContentResolver.Query(uri, projection, null, null, null);
                    if (cursor != null && cursor.MoveToFirst())
                    {
                        var column_index = cursor.GetColumnIndex(MediaStore.Images.ImageColumns.Data);
                        var imagepath = Android.Net.Uri.Parse(cursor.GetString(column_index));
                        ProcessMedia(true, imagepath);
                    }
                }
                else
                {
                    tabHost.CurrentTab = 0;
                    TabChanged();
                }
            }
        }

        /// <summary>
        /// The camera result is checked again through CheckSelfPermission, the video result
        /// through grantResults; a denial simply ends the flow.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            if (requestCode == INT_PERM_CAM)
            {
                if (ContextCompat.CheckSelfPermission(Activity, Android.Manifest.Permission.Camera) == Android.Content.PM.Permission.Granted)
                    GetPhotoItems();
            }
            else if (requestCode == INT_PERM_VID)
            {
                // Each request here asks for one permission, so grantResults[0] is its answer.
                if (grantResults.Length > 0 && grantResults[0] == Android.Content.PM.Permission.Granted)
                    GetVideoItems();
            }
        }
    }
}
