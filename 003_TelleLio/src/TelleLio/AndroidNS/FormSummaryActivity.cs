/*
 * Shows a read-only summary of one saved form and lets the user exit or reopen it for editing.
 * OnResume loads a FormHelper on a pool thread, then on the UI thread decodes the photo answers
 * held locally into mSelectedPhotos, asks the helper for the summary and dismisses the loading
 * dialog. The FormSummaryDelegate members append titles, texts, questions, answers and photo rows
 * to mLLContainer. Each photo row also puts its question into PhotoDownloadQueue. On the first
 * resume only, GetPhotosFromServer fetches those answers' images, stores them through the photo
 * data service and shows them in the tagged image views.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Text.Style;
using Android.Views;
using Android.Widget;
using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;
using TelleLio.Models.Models;
using AndroidX.AppCompat.Widget;
using System.Linq;
using SharedCore.Domain;
using SharedCore.Enums;
using SharedCore.Helpers;
using SharedCore.Interfaces;
using Toolbar = AndroidX.AppCompat.Widget.Toolbar;

namespace TelleLio.AndroidNS
{
    /// <summary>
    /// Not exported and portrait only; OpenActivity starts it with the form data id in its Intent.
    /// </summary>
    [Activity(Label = "Form Summary", Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.StateUnchanged, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class FormSummaryActivity : BaseActivity, FormSummaryDelegate
    {
        /// <summary>
        /// Scroll view around the summary; it is looked up once in OnCreate and not used again
        /// below.
        /// </summary>
        private ScrollView mSVContainer;
        /// <summary>
        /// Target of every summary view; OnResume and ClearScreen empty it before it is built
        /// again.
        /// </summary>
        private LinearLayout mLLContainer;
        private LinearLayout mLLButtons;
        private LoadingButton mBtnExit;
        private LoadingButton mBtnEdit;
        private ThemeTextView tvNavTitle;
        /// <summary>
        /// Null until the background load in OnResume assigns it, so the delegate members and
        /// GetPhotosFromQuestions depend on that load having finished.
        /// </summary>
        private FormHelper mFormHelper;

        /// <summary>
        /// One server image request: the ids GetImagesForAnswer needs plus the expected photo
        /// count, with NumberOfPhotos falling back to 1.
        /// </summary>
        private struct PhotoQueue
        {
            public long CustomerId { get; set; }
            public long FormDataId { get; set; }
            public long AnswerId { get; set; }
            public long QuestionId { get; set; }
            public long NumberOfPhotos { get; set; }
        }
        /// <summary>
        /// Stays null until the first photo row is built; OnResume reads null as nothing to
        /// download.
        /// </summary>
        private List<PhotoQueue> PhotoDownloadQueue;
        /// <summary>
        /// Set after the first load so that later resumes, such as a return from editing, do not
        /// download the photos again.
        /// </summary>
        private bool pInitLoadDone = false;
        private long mFormDataId;

        /// <summary>
        /// Question id mapped to one bitmap slot per allowed photo; a null slot means there is no
        /// picture to show for that position.
        /// </summary>
        private Dictionary<long, Bitmap[]> mSelectedPhotos;

        /// <summary>
        /// Explicit interface property that hands the helper loaded in OnResume to callers of the
        /// delegate.
        /// </summary>
        FormHelper FormSummaryDelegate.FormHelper
        {
            get{
                return mFormHelper; }
        }

        /// <summary>
        /// The id is passed under the "formDataId" key that OnCreate reads back with GetLong.
        /// </summary>
        public static void OpenActivity(Context pCtx, long pFormDataId)
        {
            Intent lIntentForm = new Intent(pCtx, typeof(FormSummaryActivity));

            lIntentForm.PutExtra("formDataId", pFormDataId);

            pCtx.StartActivity(lIntentForm);
        }



        /// <summary>
        /// Builds only the static parts: the toolbar, the button labels and the click handlers. The
        /// content is filled in OnResume.
        /// </summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            RegisterSubclass(this);

            // Set our view from the "main" layout resource
            SetContentView(Resource.Layout.formSummary);

            // ------- Toolbar & Navigation Bar setup ----------------
            ThemeHelper.ThemeSetting ts = BookItApp.Theme;

            Toolbar toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);
            toolbar.Title = "";

            tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tvNavTitle);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = "";

            ThemeHelper.SetViewColors(this, ts.NavBarColor, ts.NavBarTextColor, toolbar, false);

            // ------- Control Init ---------------------
            mSVContainer = FindViewById<ScrollView>(Resource.Id.svContainer);
            mLLContainer = FindViewById<LinearLayout>(Resource.Id.llContainer);
            mLLButtons = FindViewById<LinearLayout>(Resource.Id.llButtons);
            mBtnEdit = FindViewById<LoadingButton>(Resource.Id.btnEditForm);
            mBtnExit = FindViewById<LoadingButton>(Resource.Id.btnExitForm);

            // ------- Set button text and colors ---------------------
            mBtnEdit.Text = BookItCore.AppLocalization.Labels.common_edit.ToLower();
            // Edit is styled as the primary action; Exit keeps the default style.
            mBtnEdit.IsPrimary = true;
            mBtnExit.Text = BookItCore.AppLocalization.Labels.common_exit.ToLower();

            mBtnEdit.Visibility = ViewStates.Gone; // Show button in mFormHelper
            mBtnExit.Visibility = ViewStates.Gone; // Show button in when summary data is loaded

            // ------ Fetch data from Intent ---------------
            mFormDataId = Intent.Extras.GetLong("formDataId");

            // ------- Assign button click events ---------
            mBtnEdit.Click += (s, e) =>
            {
                // Edit form
                FormWizardActivity.OpenActivity(this, mFormDataId);
            };

            // Exit only closes this screen.
            mBtnExit.Click += (s, e) => { Finish(); };
        }

        /// <summary>
        /// Runs on every return to the screen, so the container is cleared and the whole summary is
        /// rebuilt from a freshly loaded helper, which picks up changes made in the form wizard.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            mLLContainer.RemoveAllViews();

            // Shown until the UI callback below dismisses it after the summary is built.
            var progress = this.GetLoadingDialog();

            // Start the thread to limit resources used
            ThreadPool.QueueUserWorkItem(async state => {
                // Loaded off the UI thread; everything that touches views after this point is
                // posted back with RunOnUiThread.
                mFormHelper = await FormHelper.GetInstance(this, mFormDataId, true);

                // GetPhotosFromQuestions must run before GetFormSummary, so the decoded bitmaps
                // are already in mSelectedPhotos when the photo rows read them.
                RunOnUiThread(() => {
                    tvNavTitle.Text = mFormHelper.mForm.FormName;

                    // Create a list of questions with photo buttons
                    GetPhotosFromQuestions();

                    // Create the summary of the questions/answers
                    mFormHelper.GetFormSummary();

                    progress.Dismiss();

                    // Start downloading photos from the server if
                    // 1) It's first run
                    // 2) Any photo answers have photos saved to the server
                    if (!pInitLoadDone)
                    {
                        if (PhotoDownloadQueue != null)
                        {
                            GetPhotosFromServer();
                        }
                    }
                    // Set even when the queue was null, so a download is only tried on the first
                    // resume.
                    pInitLoadDone = true;

                    // Exit becomes visible only after the summary is built; Edit is shown through
                    // ToggleEditButton.
                    mBtnExit.Visibility = ViewStates.Visible;
                });
         });
        }

        /// <summary>
        /// Rebuilds mSelectedPhotos from the Base64 strings in each photo question's PostedAnswer.
        /// A string that fails to decode, or one whose index lies past the end of the array, ends
        /// in the catch, so its slot stays null and the loop goes on.
        /// </summary>
        private void GetPhotosFromQuestions()
        {
            List<APPFormContent> lPhotoQuestions = mFormHelper.mQuestions.Where(x => x.AnswerTypeEnum == FormAnswerType.PhotoUpload)
                                                                            .ToList();
            mSelectedPhotos = new Dictionary<long, Bitmap[]>();

            if (lPhotoQuestions.Count > 0)
            {
                foreach (APPFormContent question in lPhotoQuestions)
                {
                    // Add a new entry to the dict if the question ID doesn't exist
                    if (!mSelectedPhotos.ContainsKey(question.QuestionId))
                    {
                        // The array length is the question's NumberOfPhotos, or 1 if that is null.
                        // With 3 allowed photos, slots 0 to 2 exist.
                        mSelectedPhotos.Add(question.QuestionId, new Bitmap[question.NumberOfPhotos.GetValueOrDefault(1)]);
                    }

                    // The index advances after a failure too, so each photo keeps its position. If
                    // the first of two strings fails, slot 0 stays null and slot 1 gets the second
                    // photo.
                    int count = 0;
                    foreach (string singlePhoto in question.PostedAnswer)
                    {
                        try
                        {
                            // Convert string to images
                            byte[] imageData = Convert.FromBase64String(singlePhoto);
                            Bitmap photo = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                            // Store the photo in the array in the dictionary
                            mSelectedPhotos[question.QuestionId][count] = photo;
                        }
                        catch (Exception ex)
                        {
                            System.Console.WriteLine(ex);
                        }


                        count++;
                    }
                }
            }
        }

        /// <summary>
        /// Builds a question label in black with the theme's subtitle font and a 10dp bottom
        /// margin. When pShowRequired is true a red " * " is appended.
        /// </summary>
        private TextView CreateQuestionPrompt(string pTextPrompt, bool pShowRequired)
        {
            LinearLayout.LayoutParams txtTitleParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            txtTitleParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, this));

            SpannableStringBuilder ssb = new SpannableStringBuilder();

            SpannableString strText = new SpannableString(pTextPrompt);
            strText.SetSpan(new ForegroundColorSpan(Color.Black), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
            strText.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.SubtitleFont), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
            ssb.Append(strText);

            if (pShowRequired)
            {
                SpannableString strRequired = new SpannableString(" * ");
                strRequired.SetSpan(new ForegroundColorSpan(Color.Red), 0, strRequired.Length(), SpanTypes.ExclusiveExclusive);
                ssb.Append(strRequired);
            }

            return new TextView(this)
            {
                LayoutParameters = txtTitleParams,
                TextFormatted = ssb
            };
        }

        /// <summary>
        /// Builds an answer label in the theme's text font. An empty string is shown as a gray "-"
        /// so the row does not collapse.
        /// </summary>
        private TextView CreateQuestionAnswer(string pText)
        {
            LinearLayout.LayoutParams txtTitleParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            txtTitleParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, this));

            SpannableStringBuilder ssb = new SpannableStringBuilder();

            if (pText == "")
            {
                SpannableString strText = new SpannableString("-");
                strText.SetSpan(new ForegroundColorSpan(Color.Gray), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
                strText.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
                ssb.Append(strText);
            }
            else
            {
                SpannableString strText = new SpannableString(pText);
                strText.SetSpan(new ForegroundColorSpan(Color.Black), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
                strText.SetSpan(new CustomTypefaceSpan(BookItApp.Theme.TextFont), 0, strText.Length(), SpanTypes.ExclusiveExclusive);
                ssb.Append(strText);
            }

            return new TextView(this)
            {
                LayoutParameters = txtTitleParams,
                TextFormatted = ssb
            };
        }

        /// <summary>
        /// Removes every view the summary added to the container.
        /// </summary>
        void FormSummaryDelegate.ClearScreen()
        {
            mLLContainer.RemoveAllViews();
        }

        /// <summary>
        /// Adds a black title that uses the Subtitle label type; AddSummaryText is the same except
        /// for the label type.
        /// </summary>
        void FormSummaryDelegate.AddSummaryTitle(string pText)
        {
            ThemeTextView txtTitle = new ThemeTextView(this);
            LinearLayout.LayoutParams txtTitleParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            txtTitleParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, this));
            txtTitle.LayoutParameters = txtTitleParams;

            txtTitle.Text = pText;
            txtTitle.SetTextColor(Color.Black);
            txtTitle.Type = LabelType.Subtitle;

            mLLContainer.AddView(txtTitle);
        }

        void FormSummaryDelegate.AddSummaryText(string pText)
        {
            ThemeTextView txtTitle = new ThemeTextView(this);
            LinearLayout.LayoutParams txtTitleParams = new LinearLayout.LayoutParams(
                LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            txtTitleParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, this));
            txtTitle.LayoutParameters = txtTitleParams;

            txtTitle.Text = pText;
            txtTitle.SetTextColor(Color.Black);

            mLLContainer.AddView(txtTitle);
        }

        void FormSummaryDelegate.AddSummaryQuestion(string pText, bool pIsRequired)
        {
            mLLContainer.AddView(CreateQuestionPrompt(pText, pIsRequired));
        }

        void FormSummaryDelegate.AddSummaryAnswer(string pText)
        {
            mLLContainer.AddView(CreateQuestionAnswer(pText));
        }

        /// <summary>
        /// Adds a vertical row of image views, one for each entry in pPhotos; only the count of
        /// pPhotos is used, not its strings. A view starts hidden with a placeholder and is shown
        /// only when a bitmap for its position is known, either now from mSelectedPhotos or later
        /// from GetPhotosFromServer.
        /// </summary>
        void FormSummaryDelegate.AddSummaryAnswerPhotos(long pQuestionId, List<string> pPhotos)
        {
            LinearLayout.LayoutParams llcLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            // This margin is set in pixels, unlike the dp margins of the text rows.
            llcLayoutParams.SetMargins(0, 0, 0, 10);

            // Create container
            LinearLayout llc = new LinearLayout(this)
            {
                LayoutParameters = llcLayoutParams,
                Orientation = Orientation.Vertical
            };

            // x starts at 1 for the Tag, so index x - 1 is used to look up the bitmap array.
            for (int x = 1; x <= pPhotos.Count; x++)
            {
                ImageView image = new ImageView(this);

                LinearLayout.LayoutParams imagePhotoParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                imagePhotoParams.SetMargins(5, 5, 5, 5);
                imagePhotoParams.Weight = 1;

                image.LayoutParameters = imagePhotoParams;

                image.Background = GetDrawable(Resource.Drawable.image_outline);
                image.SetImageDrawable(GetDrawable(Resource.Drawable.add_photo));
                image.SetScaleType(ImageView.ScaleType.CenterInside);
                // Tag is "questionId_x" with x starting at 1. GetPhotosFromServer finds the view
                // again through this Tag. For question 40 with two photos, the Tags are "40_1"
                // and "40_2".
                image.Tag = pQuestionId + "_" + x;
                image.Id = View.GenerateViewId();
                image.Visibility = ViewStates.Gone;

                // ElementAtOrDefault returns null both for an empty slot and for a position past
                // the array, so such views stay hidden.
                if (mSelectedPhotos != null && mSelectedPhotos.ContainsKey(pQuestionId) && mSelectedPhotos[pQuestionId].ElementAtOrDefault(x-1) != null)
                {
                    image.SetImageBitmap(mSelectedPhotos[pQuestionId].ElementAtOrDefault(x - 1));
                    image.Visibility = ViewStates.Visible;
                }

                llc.AddView(image);
            }

            // The question is queued whether or not local photos were found, so the server is
            // asked for every photo question shown.
            AddToPhotoDownloadQueue(pQuestionId);

            mLLContainer.AddView(llc);
        }

        /// <summary>
        /// Queues one server request for the question; if no question with that id is in
        /// mQuestions, nothing is queued. Calling it twice for the same question queues it twice.
        /// </summary>
        private void AddToPhotoDownloadQueue(long pQuestionId)
        {
            APPFormContent answer = mFormHelper.mQuestions.Where(x => x.QuestionId == pQuestionId)
                                                           .FirstOrDefault();

            if (answer != null)
            {
                if (PhotoDownloadQueue == null)
                {
                    PhotoDownloadQueue = new List<PhotoQueue>();
                }

                PhotoQueue queueItem = new PhotoQueue()
                {
                    CustomerId = BookItApp.Auth.UserId,
                    FormDataId = mFormHelper.mForm.FormDataId,
                    AnswerId = answer.AnswerId,
                    QuestionId = answer.QuestionId,
                    NumberOfPhotos = answer.NumberOfPhotos.GetValueOrDefault(1)
                };

                PhotoDownloadQueue.Add(queueItem);
            }
        }

        /// <summary>
        /// Downloads the queued answers' images on a pool thread. Each piece of UI work is posted
        /// with RunOnUiThread and then waited on through a TaskCompletionSource, so the worker goes
        /// on only after the UI step is done. Edit is disabled for the whole download.
        /// </summary>
        private void GetPhotosFromServer()
        {
            // A second loading dialog, dismissed in the last UI step.
            var progress = this.GetLoadingDialog();

            ThreadPool.QueueUserWorkItem(async state => {
                TaskCompletionSource<bool> t1 = new TaskCompletionSource<bool>();
                this.RunOnUiThread(delegate
                {
                    mBtnEdit.DisableButton();
                    t1.TrySetResult(true);
                });
                t1.Task.Wait();

                var svc = await SharedCore.DataServices.Implementation.APPFormContentPhotosService.NewService();

                // Iterates over a copy, so a later change to PhotoDownloadQueue cannot disturb the
                // loop.
                foreach (PhotoQueue queueItem in PhotoDownloadQueue.ToList())
                {

                    // A null result, a failed result or one with no images is skipped without any
                    // message to the user.
                    var ret = await SharedCore.WebServices.WebHandler.Instance.GetImagesForAnswer(BookItApp.Auth, queueItem.FormDataId, queueItem.CustomerId, queueItem.QuestionId, queueItem.AnswerId);

                    if (ret != null)
                    {
                        if (ret.Success)
                        {
                            if (ret.Images != null)
                            {
                                TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
                                this.RunOnUiThread(delegate
                                {
                                    for (int i = 0; i < ret.Images.Count; i++)
                                    {
                                        BIFormAnswerImage photoData = ret.Images[i];
                                        int photoIndex = i;
                                        // Saving each image is queued separately and is not
                                        // awaited, so the download loop does not wait for it.
                                        // photoIndex is a copy so each queued save gets its own
                                        // index.
                                        ThreadPool.QueueUserWorkItem(async state2 => {
                                            await svc.UpdatePhotoFromServer(photoData, queueItem.QuestionId, photoIndex);
                                        });

                                        // Set the flag so when the user clicks the button after editing, the photos
                                        // fetch isn't triggered again
                                        mFormHelper.SetPhotoAnswersFromServer(queueItem.QuestionId, ret.Images);

                                        // The Tag of the dynamically created Image control.
                                        string imageTag = queueItem.QuestionId + "_" + (i + 1);

                                        // 1) Make sure the image control has been loaded on the screen
                                        // 2) It is actually an ImageView
                                        if (mLLContainer.FindViewWithTag(imageTag) != null && mLLContainer.FindViewWithTag(imageTag) is ImageView)
                                        {
                                            // Convert string to images
                                            byte[] imageData = Convert.FromBase64String(photoData.Photo);
                                            Bitmap photo = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);

                                            // Store the photo in the array in the dictionary
                                            if (i < mSelectedPhotos[queueItem.QuestionId].Length)
                                                mSelectedPhotos[queueItem.QuestionId][i] = photo;

                                            (mLLContainer.FindViewWithTag(imageTag) as ImageView).Visibility = ViewStates.Visible;
                                            (mLLContainer.FindViewWithTag(imageTag) as ImageView).SetImageBitmap(photo);
                                        }
                                    }
                                    tcs.TrySetResult(true);
                                });
                                tcs.Task.Wait();
                            }
                        }
                    }
                }

                // Final UI step: enable Edit again, reset the queue so the same items are not
                // fetched twice, and close the dialog.
                TaskCompletionSource<bool> t3 = new TaskCompletionSource<bool>();
                this.RunOnUiThread(delegate
                {
                    mBtnEdit.EnableButton();
                    // Clear data
                    PhotoDownloadQueue = new List<PhotoQueue>();
                    // Dismiss progress dialog
                    progress.Dismiss();
                    t3.TrySetResult(true);
                });
                t3.Task.Wait();
            });
        }

        /// <summary>
        /// Called through the delegate to show or hide Edit; OnCreate starts it hidden.
        /// </summary>
        void FormSummaryDelegate.ToggleEditButton(bool pShow)
        {
            if (pShow)
            {
                mBtnEdit.Visibility = ViewStates.Visible;
            }
            else
            {
                mBtnEdit.Visibility = ViewStates.Gone;
            }
        }
    }
}
