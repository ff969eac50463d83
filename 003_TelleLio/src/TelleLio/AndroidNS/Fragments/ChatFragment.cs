/*
 * Shows one chat conversation, optionally tied to an appointment id and a consult id, and
 * exchanges messages through the shared SignalR chat hub proxy. OnViewCreated binds the views and
 * fills ChatAdapter from the history passed to the constructor. It then connects on a worker
 * thread and registers hub handlers that add incoming messages, confirm the user's own sent ones
 * by MessageGuid and refresh the recipient's online state. Text goes out through SendMessage.
 * Photos come from the camera or gallery into OnActivityResult, are cached and handed to
 * SendPhotoActivity for a caption, then return to AttachPhoto for sending. Thread-pool callbacks
 * post their view changes back through RunOnUiThread.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.Helpers;
using TelleLio.Models.Models;
using AndroidX.Core.App;
using AndroidX.Fragment.App;
using AndroidX.Core.Content;
using System.IO;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using static AndroidX.ViewPager.Widget.ViewPager;
using AndroidX.AppCompat.App;

namespace TelleLio.AndroidNS.fragments
{
    public class ChatFragment : AndroidX.Fragment.App.Fragment
    {

        /// <summary>
        /// Request codes for StartActivityForResult and RequestPermissions. RESULT_CAPTURE_CAMERA
        /// serves both the camera permission request and the camera activity; they stay apart
        /// because their results arrive in different callbacks.
        /// </summary>
        const int RESULT_CAPTURE_CAMERA = 0;
        const int RESULT_PICK_IMAGE = 1;
        const int RESULT_ATTACH_PHOTO = 2;

        /// <summary>
        /// File URI of the image file made in StartCameraIntent. OnActivityResult reads its Path
        /// after the camera returns, so it must still hold that file between the two calls.
        /// </summary>
        Android.Net.Uri mCurrentPicURI;
        /// <summary>
        /// Taken from BookItApp.ChatHubProxy after ConnectToChatHub in OnViewCreated. It stays null
        /// until that worker finishes, which CheckIfOnline checks for.
        /// </summary>
        IHubProxy mHubProxy;

        ChatAdapter mAdapter;
        Activity mActivity;
        View mLayout;
        ViewGroup mParentContainer;

        bool mInitLoadDone = false;

        LinearLayout llRecipientBar;
        ImageView ivRecipientPhoto;
        ThemeTextView tvRecipientName, tvRecipientStatus;
        ImageView ivRecipientStatusIcon;
        ListView lvChats;
        LinearLayout llComposerContainer;
        Button btnAttachPhoto;
        EditText etMessageComposer;
        Button btnSend;
        /// <summary>
        /// History given to the constructor; OnViewCreated gives the adapter an empty list when
        /// this is null.
        /// </summary>
        public List<TelleLio.Models.Models.BIChat> mHistory;

        /// <summary>
        /// Copied onto each outgoing message. A consult id of exactly 0 keeps text messages local
        /// in SendMessage.
        /// </summary>
        public long? mAppointmentId, mConsultId;

        /// <summary>
        /// The other participant. When null, the recipient bar is hidden and outgoing messages
        /// target user id 0.
        /// </summary>
        public SharedCore.Domain.APPUser mRecipient;

        /// <summary>
        /// Read once in OnViewCreated to hide the composer; later changes go through
        /// SetDisableSend.
        /// </summary>
        public bool mShouldDisabledSend = false;

        /// <summary>
        /// Set at the end of OnViewCreated, even when its body threw; SetDisableSend ignores calls
        /// made before that.
        /// </summary>
        public bool mViewsAreInitialized = false;
        /// <summary>
        /// current login user
        /// </summary>
        /// 
        public SharedCore.Domain.APPUser mCurrentUser;

        /// <summary>
        /// Leaves recipient, ids and history null, so the view shows no recipient bar and starts
        /// with an empty chat.
        /// </summary>
        public ChatFragment() { }

        /// <summary>
        /// pShouldDisableSend takes effect in OnViewCreated, where it hides the composer.
        /// </summary>
        public ChatFragment(SharedCore.Domain.APPUser pRecipient, long? pApptId, long? pConsultId, List<TelleLio.Models.Models.BIChat> pHistory, bool pShouldDisableSend = false)
        {
            mRecipient = pRecipient;
            mAppointmentId = pApptId;
            mConsultId = pConsultId;
            mHistory = pHistory;
            mShouldDisabledSend = pShouldDisableSend;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Kept because worker-thread callbacks later post to the UI through
            // mActivity.RunOnUiThread.
            mActivity = Activity;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            // With attachToRoot false, the returned view is not added to container here; the
            // fragment manager places it.
            mLayout = inflater.Inflate(Resource.Layout.fragment_chat, container, false);
            mParentContainer = container;

            // Replaces the shared BookItApp.Auth with a LocalAuth built from the package name each
            // time the view is created. The code below reads UserId and CompanyId from it.
            BookItApp.Auth = new SharedCore.AuthServices.LocalAuth(Activity.ApplicationContext.PackageName);


            return mLayout;
        }

        /// <summary>
        /// Gets adapter holder for parent window
        /// </summary>
        /// <returns></returns>
        public List<TelleLio.Models.Models.BIChat> GetDisplayedMessages()
        {
            // Before OnViewCreated makes the adapter, callers get a fresh empty list rather than
            // null. After that they get the adapter's own list object.
            if (mAdapter != null && mAdapter.mChatHolder != null)
            {
                return mAdapter.mChatHolder;
            }
            return new List<TelleLio.Models.Models.BIChat>();
        }


        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            llRecipientBar = view.FindViewById<LinearLayout>(Resource.Id.fragment_chat_llRecipientBar);
            ivRecipientPhoto = view.FindViewById<ImageView>(Resource.Id.fragment_chat_ivRecipientPhoto);
            tvRecipientName = view.FindViewById<ThemeTextView>(Resource.Id.fragment_chat_tvRecipientName);
            ivRecipientStatusIcon = view.FindViewById<ImageView>(Resource.Id.fragment_chat_ivRecipientStatus);
            tvRecipientStatus = view.FindViewById<ThemeTextView>(Resource.Id.fragment_chat_tvRecipientStatus);
            lvChats = view.FindViewById<ListView>(Resource.Id.fragment_chat_lvChats);
            llComposerContainer = view.FindViewById<LinearLayout>(Resource.Id.fragment_chat_llComposer);
            btnAttachPhoto = view.FindViewById<Button>(Resource.Id.fragment_chat_btnAttachPhoto);
            etMessageComposer = view.FindViewById<EditText>(Resource.Id.fragment_chat_etMessage);
            btnSend = view.FindViewById<Button>(Resource.Id.fragment_chat_btnSend);
            try
            {

                ShowLoading();

                // A null history becomes an empty list here, so the adapter always gets a list.
                mAdapter = new ChatAdapter(mActivity, this, lvChats, mHistory ?? new List<TelleLio.Models.Models.BIChat>(), mAppointmentId, mConsultId);
                lvChats.Adapter = mAdapter;
                // StackFromBottom fills the list from the bottom edge, so a short history sits
                // next to the composer.
                lvChats.StackFromBottom = true;
                // The recipient shows as offline until the hub answers IsOnline.
                ShowRecipientStatus(false);

                // The connection runs on the thread pool while the rest of OnViewCreated goes on,
                // so the button wiring below may finish before the hub is reached.
                System.Threading.ThreadPool.QueueUserWorkItem(async (state) => {

                    await BookItApp.ConnectToChatHub();

                    mHubProxy = BookItApp.ChatHubProxy;

                    mActivity.RunOnUiThread(() =>
                    {
                        HideLoading();

                        // A null proxy after connecting means the hub could not be reached. The
                        // bar and composer are hidden, and no handlers are registered.
                        if (mHubProxy == null)
                        {
                            ShowCannotConnectView();
                            return;
                        }

                        if (mRecipient != null)
                        {
                            System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
                            {
                                CheckIfOnline(mRecipient.UserId);
                            });
                        }

                        // The hub pushes chat messages here, including the echo of the user's own
                        // message after SendGroup.
                        mHubProxy.On<TelleLio.Models.Models.BIChat>("broadcastMessage", (msg) =>
                        {
                            try
                            {
                                mActivity.RunOnUiThread(() =>
                                {
                                    // Messages from others are appended as new ones. The user's
                                    // own echo only updates the entry SendMessage or AttachPhoto
                                    // already added, found by its MessageGuid.
                                    if (msg.SentById != BookItApp.Auth.UserId)
                                    {
                                        mAdapter.AddNewMessage(lvChats, msg, false);
                                    }
                                    else
                                    {
                                        mAdapter.SetSentMessageStatus(msg.MessageGuid);
                                    }
                                    mAdapter.NotifyDataSetChanged();
                                });

                                // Every received message also starts a fresh IsOnline query for
                                // the recipient.
                                if (mRecipient != null)
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
                                    {
                                        CheckIfOnline(mRecipient.UserId);
                                    });
                                }
                            }
                            catch (Exception exc)
                            {
                                System.Console.WriteLine(exc.Message);
                            }
                        });

                        // Only the current recipient's id causes a refresh. The state then comes
                        // from the hub's IsOnline answer, not from which event fired.
                        mHubProxy.On<long>("NotifyOnline", (pUserId) => {
                            try
                            {
                                if (mRecipient != null && pUserId == mRecipient.UserId)
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem(async (state) => {
                                        CheckIfOnline(pUserId);
                                    });
                                }
                            }
                            catch (Exception exc)
                            {
                                System.Console.WriteLine(exc.Message);
                            }
                        });

                        mHubProxy.On<long>("NotifyOffline", (pUserId) => {
                            try
                            {
                                if (mRecipient != null && pUserId == mRecipient.UserId)
                                {
                                    System.Threading.ThreadPool.QueueUserWorkItem(async (state) => {
                                        CheckIfOnline(pUserId);
                                    });
                                }
                            }
                            catch (Exception exc)
                            {
                                System.Console.WriteLine(exc.Message);
                            }
                        });
                    });
                });

                // SendMessage and AttachPhoto call ConnectToChatHub themselves, so sending does
                // not wait for the connection started above.
                btnSend.Click += SendMessage;
                btnSend.Text = BookItCore.AppLocalization.Labels.common_sendBtn;

                mCurrentUser = BookItApp.CurrentUser;
                if (mRecipient != null)
                {
                    llRecipientBar.Visibility = ViewStates.Visible;
                    tvRecipientName.Type = LabelType.SubtitleText;
                    tvRecipientName.Text = $"{mRecipient.FirstName} {mRecipient.LastName}";
                    // The name shows at once; the photo arrives later from a worker.
                    SetRecipientPhoto();


                }
                else
                {
                    llRecipientBar.Visibility = ViewStates.Gone;

                }

                // Gone drops the composer from the layout, unlike ShowCannotConnectView, which
                // keeps the space.
                if (mShouldDisabledSend)
                {
                    llComposerContainer.Visibility = ViewStates.Gone;
                }

                btnAttachPhoto.Click += (s, e) =>
                {
                    // Nulls are passed because SetRequestPhoto does not use its sender or
                    // arguments.
                    SetRequestPhoto(null, null);
                };
            }
            catch (Exception exc)
            {
                // Any failure while wiring up leaves the fragment in the cannot-connect state.
                System.Console.WriteLine(exc.Message);
                ShowCannotConnectView();
            }

            mViewsAreInitialized = true;
        }

        public void SetDisableSend(bool pDisabledSend)
        {
            // Before the views exist this does nothing, and the constructor flag decides instead.
            if (mViewsAreInitialized)
            {
                if (pDisabledSend)
                {
                    llComposerContainer.Visibility = ViewStates.Gone;
                }
                else
                {
                    llComposerContainer.Visibility = ViewStates.Visible;
                }
            }

        }

        void ShowCannotConnectView()
        {
            // Invisible hides both bars but keeps their space in the layout.
            llRecipientBar.Visibility = ViewStates.Invisible;
            llComposerContainer.Visibility = ViewStates.Invisible;
        }

        void CheckIfOnline(long pUserId)
        {
            // Returns at once, and the answer reaches the UI later. If the proxy is null or Invoke
            // throws, isOnline stays false and the recipient shows as offline.
            System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
            {
                bool isOnline = false;
                try
                {
                    if (mHubProxy != null)
                    {
                        isOnline = await mHubProxy.Invoke<bool>("IsOnline", pUserId);
                    }
                }
                catch (Exception exc)
                {
                    System.Console.WriteLine(exc.StackTrace);
                }

                mActivity.RunOnUiThread(() =>
                {
                    ShowRecipientStatus(isOnline);
                });
            });
        }


        public void SetRecipientPhoto()
        {


            // The request runs on the thread pool. It reads mRecipient, which OnViewCreated checks
            // for null before calling.
            System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
            {
                var userPhotoReturn = await SharedCore.WebServices.WebHandler.Instance.GetProfilePhotoFor(BookItApp.Auth, mRecipient.UserId);
                // The photo is taken only when the call succeeds and the first returned user has a
                // non-empty Photo. Otherwise mRecipient.Photo keeps whatever it already held, and
                // that is still drawn below.
                if (userPhotoReturn != null && userPhotoReturn.Success && !string.IsNullOrEmpty(userPhotoReturn.Users[0].Photo))
                {
                    byte[] imgBytes = Convert.FromBase64String(userPhotoReturn.Users[0].Photo);
                    mRecipient.Photo = imgBytes;
                }

                mActivity.RunOnUiThread(() =>
                {
                    try
                    {
                        if (mRecipient.Photo != null)
                        {
                            // The preset 100 by 100 out size and the 100 target go to
                            // StaticHelper.CalculateInSampleSize. Its result sets how far the
                            // decode scales down.
                            BitmapFactory.Options options = new BitmapFactory.Options();
                            int reqSize = 100;
                            options.OutHeight = reqSize;
                            options.OutWidth = reqSize;
                            options.InSampleSize = StaticHelper.CalculateInSampleSize(options, reqSize, reqSize);

                            Bitmap bm = BitmapFactory.DecodeByteArray(mRecipient.Photo, 0, mRecipient.Photo.Length, options);
                            ivRecipientPhoto.SetImageBitmap(bm);
                        }
                    }
                    catch (Exception exc)
                    {
                        // Decode or display errors are swallowed, and the image view keeps its
                        // previous content.
                        System.Console.WriteLine();
                    }
                });
            });

        }

        /// <summary>
        /// async void because it is a Click handler. Nothing awaits it, so all errors are caught
        /// inside.
        /// </summary>
        async void SendMessage(object sender, EventArgs e)
        {
            try
            {
                StaticHelper.HideKeyboard(mActivity);

                // Empty or whitespace-only text sends nothing and leaves the composer as it was.
                if (!string.IsNullOrWhiteSpace(etMessageComposer.Text))
                {
                    BIChat chat = new BIChat();
                    chat.BinaryContent = null;
                    // The broadcastMessage handler compares this id with Auth.UserId to tell an
                    // echo from an incoming message.
                    chat.SentById = BookItApp.Auth.UserId;
                    chat.SentOn = DateTime.Now;
                    chat.CompanyId = BookItApp.Auth.CompanyId;
                    chat.Message = etMessageComposer.Text;
                    chat.SentBy = new Models.Models.BIUser() { UserId = BookItApp.Auth.UserId, FirstName = mCurrentUser.FirstName, LastName = mCurrentUser.LastName };
                    chat.TargetUserId = mRecipient != null ? mRecipient.UserId : 0;
                    chat.AppointmentId = mAppointmentId;
                    chat.ConsultId = mConsultId;
                    // A new Guid for each message. The hub's echo carries it back so
                    // SetSentMessageStatus can find this entry.
                    chat.MessageGuid = Guid.NewGuid();
                    mActivity.RunOnUiThread(() =>
                    {
                        // The composer is emptied before connecting, so from here the text lives
                        // only in chat.
                        etMessageComposer.Text = "";
                    });

                    // mHubProxy is not reassigned after this call; the proxy stored by
                    // OnViewCreated is used.
                    await BookItApp.ConnectToChatHub();

                    // Example: ConsultId 0 appends the message with false and returns without
                    // reaching SendGroup. ConsultId null or 5 appends it with true and then sends
                    // it.
                    if (mConsultId.HasValue && mConsultId == 0)
                    {
                        mAdapter.AddNewMessage(lvChats, chat, false);
                        return;
                    }
                    else
                    {
                        mActivity.RunOnUiThread(() =>
                        {
                            // Shown before SendGroup so it appears at once; the hub's echo later
                            // updates it through SetSentMessageStatus.
                            mAdapter.AddNewMessage(lvChats, chat, true);
                        });
                    }

                    // The task from Invoke is not awaited; delivery is confirmed only by the
                    // broadcastMessage echo.
                    mHubProxy.Invoke("SendGroup", chat);
                }
            }
            catch (Exception exc)
            {
                System.Console.WriteLine(exc.Message);
            }
        }

        /// A taken or picked photo goes to SendPhotoActivity for its caption; RESULT_ATTACH_PHOTO sends it.
        void AskCaption(byte[] pPhoto)
        {
            // Cached under "currentSendChatPhoto" for the current user id. OnActivityResult reads
            // the same key back when RESULT_ATTACH_PHOTO returns.
            SharedCore.Helpers.DataHelper.SaveCachedData(pPhoto, "currentSendChatPhoto", BookItApp.Auth.UserId);
            StartActivityForResult(new Intent(mActivity, typeof(SendPhotoActivity)), RESULT_ATTACH_PHOTO);
        }

        void AttachPhoto(string pPhotoBase64, string pMessage)
        {
            StaticHelper.HideKeyboard(mActivity);

            // Takes a base64 string; a blank one sends nothing.
            if (!string.IsNullOrWhiteSpace(pPhotoBase64))
            {
                BIChat chat = new BIChat();
                chat.BinaryContent = pPhotoBase64;
                chat.HasBinaryContent = true;
                chat.SentById = BookItApp.Auth.UserId;
                chat.SentOn = DateTime.Now;
                chat.SentBy = new Models.Models.BIUser() { UserId = BookItApp.Auth.UserId, FirstName = mCurrentUser.FirstName, LastName = mCurrentUser.LastName };
                chat.CompanyId = BookItApp.Auth.CompanyId;
                // pMessage is the caption from SendPhotoActivity and is null when that result
                // carried no "message" extra.
                chat.Message = pMessage;
                // As with text messages, with no recipient the target is 0.
                chat.TargetUserId = mRecipient != null ? mRecipient.UserId : 0;
                chat.AppointmentId = mAppointmentId;
                chat.ConsultId = mConsultId;
                chat.MessageGuid = Guid.NewGuid();

                // Unlike SendMessage, the photo joins the list only after connecting and invoking
                // throw nothing. On failure the user gets an alert and the list is left unchanged.
                System.Threading.ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    bool exceptionOcurred = false;
                    try
                    {
                        await BookItApp.ConnectToChatHub();
                        mHubProxy.Invoke("SendGroup", chat);
                    }
                    catch (Exception exc)
                    {
                        exceptionOcurred = true;
                        System.Console.WriteLine(exc.Message);
                    }

                    mActivity.RunOnUiThread(() =>
                    {
                        if (!exceptionOcurred)
                        {
                            mAdapter.AddNewMessage(lvChats, chat, true);

                            etMessageComposer.Text = "";
                        }
                        else
                        {
                            mActivity.Alert("", BookItCore.AppLocalization.Messages.chat_couldNotConnect);
                        }
                    });
                });
            }
        }

        void ShowRecipientStatus(bool pOnline)
        {
            // Mutate gives this drawable its own state, so the colour filter does not tint other
            // drawables loaded from lIconCircle.
            var lIconUnwrapped = mActivity.GetDrawable(Resource.Drawable.lIconCircle).Mutate();

            if (pOnline)
            {
                // SrcIn keeps the icon's shape and replaces its colour: the success colour when
                // online, the pending colour when offline.
                lIconUnwrapped.SetColorFilter(BookItApp.Theme.BGSuccess, PorterDuff.Mode.SrcIn);
                tvRecipientStatus.Text = BookItCore.AppLocalization.Labels.chat_online;
            }
            else
            {
                lIconUnwrapped.SetColorFilter(BookItApp.Theme.BGPending, PorterDuff.Mode.SrcIn);
                tvRecipientStatus.Text = BookItCore.AppLocalization.Labels.chat_offline;
            }

            ivRecipientStatusIcon.SetImageDrawable(lIconUnwrapped);
        }

        public void ShowLoading()
        {
        }

        public void HideLoading()
        {
        }

        private void SetRequestPhoto(object sender, EventArgs e)
        {
            // SetButton, SetButton2 and SetButton3 fill the positive, negative and neutral
            // buttons: take a photo, pick from the library, cancel.
            var lArgsAlert = new Android.App.AlertDialog.Builder(mActivity).Create();
            lArgsAlert.SetTitle(BookItCore.AppLocalization.Labels.common_sendAPhoto);
            lArgsAlert.SetMessage(BookItCore.AppLocalization.Labels.common_selectAnOption);
            lArgsAlert.SetButton(BookItCore.AppLocalization.Labels.common_takeAPhoto, (c, ev) =>
            {
                // If the permission is granted, the camera starts at once. Otherwise the user
                // either sees a rationale snackbar first or gets the request directly. The answer
                // comes to OnRequestPermissionsResult under RESULT_CAPTURE_CAMERA.
                if (ContextCompat.CheckSelfPermission(mActivity, Manifest.Permission.Camera) == Permission.Granted)
                {
                    StartCameraIntent();
                }
                else
                {
                    if (ActivityCompat.ShouldShowRequestPermissionRationale(mActivity, Manifest.Permission.Camera))
                    {
                        // The indefinite snackbar stays until OK is tapped, which then asks for
                        // the permission.
                        Google.Android.Material.Snackbar.Snackbar.Make(
                            mLayout,
                            BookItCore.AppLocalization.Messages.permission_camera_specialRequest,
                            Google.Android.Material.Snackbar.Snackbar.LengthIndefinite
                        ).SetAction(BookItCore.AppLocalization.Labels.common_ok, new Action<View>((View obj) =>
                        {
                            RequestPermissions(new string[] { Manifest.Permission.Camera }, RESULT_CAPTURE_CAMERA);
                        })).Show();
                    }
                    else
                    {
                        RequestPermissions(new string[] { Manifest.Permission.Camera }, RESULT_CAPTURE_CAMERA);
                    }
                }
            });
            lArgsAlert.SetButton2(BookItCore.AppLocalization.Labels.common_sendFromLibrary, (c, ev) =>
            {
                var intent = new Intent();
                intent.SetType("image/*");
                intent.SetAction(Intent.ActionGetContent);
                StartActivityForResult(Intent.CreateChooser(intent, BookItCore.AppLocalization.Labels.common_sendFromLibrary), RESULT_PICK_IMAGE);
            });

            lArgsAlert.SetButton3(BookItCore.AppLocalization.Labels.common_cancelBtn, (c, ev) => { });

            lArgsAlert.Show();
        }

        public void StartCameraIntent()
        {

            try
            {


                Intent mIntentCapturePhoto = new Intent(MediaStore.ActionImageCapture);

                // The Chat folder sits in the app's external files directory. Mkdir just returns
                // false when it already exists. A new GUID name for each capture keeps earlier
                // photos from being overwritten.
                Java.IO.File chatPhotosDir = new Java.IO.File(mActivity.GetExternalFilesDir(null), "Chat"); chatPhotosDir.Mkdir();
                Java.IO.File imgFile = new Java.IO.File(chatPhotosDir, System.Guid.NewGuid().ToString() + ".png"); imgFile.CreateNewFile();
                // Two URIs for one file. The file URI is kept for reading the path later. The
                // camera app gets a FileProvider content URI, since handing a file URI to another
                // app throws on Android 7 and later.
                mCurrentPicURI = Android.Net.Uri.FromFile(imgFile);

                // The authority, package name plus ".FileProvider", must match the app's
                // FileProvider declaration.
                Android.Net.Uri outputFileUri = FileProvider.GetUriForFile(mActivity, mActivity.PackageName + ".FileProvider", imgFile);
                mIntentCapturePhoto.PutExtra(MediaStore.ExtraOutput, outputFileUri);

                // On API 19 and below, write access is granted to each app that can handle the
                // capture intent. Newer versions rely on the flag set on the intent.
                if ((int)Android.OS.Build.VERSION.SdkInt <= 19)
                {
                    var resInfoList = Context.PackageManager.QueryIntentActivities(mIntentCapturePhoto, PackageInfoFlags.MatchDefaultOnly);
                    foreach (var resolveInfo in resInfoList)
                    {
                        var packageName = resolveInfo.ActivityInfo.PackageName;
                        Context.GrantUriPermission(packageName, outputFileUri, ActivityFlags.GrantWriteUriPermission);
                    }
                }
                else
                {
                    mIntentCapturePhoto.AddFlags(ActivityFlags.GrantWriteUriPermission);
                }

                StartActivityForResult(mIntentCapturePhoto, RESULT_CAPTURE_CAMERA);
            }
            catch (Exception exc)
            {
                // The failure is logged. The alert's action opens this app's settings page, where
                // camera and storage permissions can be granted.
                SharedCore.Helper.MasterLogger.LogMsg(exc);
                mActivity.Alert(BookItCore.AppLocalization.Labels.common_could_not_start_camera, BookItCore.AppLocalization.Messages.common_allow_camera_storage_permission, () =>
                {

                    mActivity.StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings,
                            Android.Net.Uri.Parse("package:" + Application.Context.PackageName)));

                });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [Android.Runtime.GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Only a single granted result for the camera request code starts the camera again; a
            // denial does nothing.
            if (grantResults.Length == 1 && grantResults[0] == Permission.Granted && requestCode == RESULT_CAPTURE_CAMERA)
            {
                StartCameraIntent();

            }
        }

        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {

            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled results are ignored, so nothing is cached or sent.
            if (resultCode == (int)Result.Ok)
            {
                if (requestCode == RESULT_CAPTURE_CAMERA)
                {
                    //get height and width of display
                    int height = Resources.DisplayMetrics.HeightPixels;
                    // StaticHelper.LoadAndResizeBitmap gets the display's pixel size as its target
                    // before the photo is encoded.
                    int width = Resources.DisplayMetrics.WidthPixels;

                    using (var mBitmap = StaticHelper.LoadAndResizeBitmap(mCurrentPicURI.Path, width, height))
                    {
                        byte[] mBytes;
                        using (var mStream = new MemoryStream())
                        {
                            // JPEG quality 50 on the 0 to 100 scale.
                            mBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, mStream);
                            mBytes = mStream.ToArray();
                        }

                        if (mBytes != null)
                        {
                            AskCaption(mBytes);
                        }
                    }
                }
                else if (requestCode == RESULT_PICK_IMAGE)
                {

                    // The picked image is decoded at full size, with no sample size, before being
                    // encoded as JPEG.
                    var uri = data.Data;

                    using (var mBitmap = BitmapFactory.DecodeStream(Android.App.Application.Context.ContentResolver.OpenInputStream(uri)))
                    {
                        byte[] mBytes;

                        using (var mStream = new MemoryStream())
                        {
                            mBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, mStream);
                            mBytes = mStream.ToArray();
                        }

                        if (mBytes != null)
                        {
                            AskCaption(mBytes);
                        }
                    }

                }
                else if (requestCode == RESULT_ATTACH_PHOTO)
                {
                    // Reads back the bytes AskCaption cached; the bytes are in the wrapper's Data.
                    var mData = SharedCore.Helpers.DataHelper.GetCachedData<byte[]>("currentSendChatPhoto", BookItApp.Auth.UserId);

                    // Decoded again with the same 100 target used for the recipient photo, then
                    // re-encoded as JPEG 50. A captured photo is therefore compressed twice.
                    BitmapFactory.Options lArgsOpts = new BitmapFactory.Options();
                    int reqSize = 100;
                    lArgsOpts.OutHeight = reqSize;
                    lArgsOpts.OutWidth = reqSize;
                    lArgsOpts.InSampleSize = StaticHelper.CalculateInSampleSize(lArgsOpts, reqSize, reqSize);

                    var mBitmap = BitmapFactory.DecodeByteArray(mData.Data, 0, mData.Data.Length, lArgsOpts);

                    // The caption SendPhotoActivity returned in its "message" extra.
                    var mParamMessage = data.Extras.GetString("message");

                    byte[] mBytes;
                    using (var mStream = new MemoryStream())
                    {
                        mBitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, mStream);
                        mBytes = mStream.ToArray();
                    }

                    if (mBytes != null)
                    {
                        // Base64 turns every 3 bytes into 4 characters, so a 30,000-byte JPEG
                        // becomes a 40,000-character BinaryContent.
                        AttachPhoto(Convert.ToBase64String(mBytes), mParamMessage);
                    }


                }

            }

        }
       

    

    }

}
