using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Text;
using Android.Text.Style;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

using AndroidX.Core.Content;

using TelleLio.AndroidNS.backend;
using TelleLio.AndroidNS.domain;
using TelleLio.AndroidNS.fragments;
using TelleLio.AndroidNS.Helpers;
using TelleLio.AndroidNS.Subclasses;

using BookItCore.AppLocalization;

using SharedCore.Enums;
using SharedCore.Helper;
using SharedCore.Helpers;
using SharedCore.Interfaces;

namespace TelleLio.AndroidNS
{
    [Activity(Label = "Form Wizard", Theme = "@style/MyAppTheme", WindowSoftInputMode = SoftInput.AdjustResize, ScreenOrientation = ScreenOrientation.Portrait, Exported = false)]
    public class FormWizardActivity : BaseActivity, FormWizardDelegate
    {
        /// <summary>
        /// These request codes double as the permission request code, the camera result code and
        /// the gallery result code.
        /// </summary>
        private const int RESULT_CAPTURE_CAMERA = 0;
        private const int RESULT_PICK_IMAGE = 1;
        /// <summary>
        /// Base id for photo slot views. Slot n gets this value plus n.
        /// </summary>
        private const int VIEW_ID_IMAGEVIEW = 2001;

        private ScrollView mSVContainer;
        private LinearLayout mLLContainer;
        private LinearLayout mLLButtons;
        private LinearLayout mLLNavigationButtons;
        private LoadingButton mBtnNext;
        private LoadingButton mBtnPrevious;
        private LinearLayout mLLPostFormButtons;
        private LoadingButton mBtnSaveAndExit;
        private LoadingButton mBtnSubmit;

        private LinearLayout mLLProgressContainer;
        private ProgressContainerView mProgressView;

        private FormHelper mFormHelper;
        private long mFormDataId;
        private long mQuestionId = 0;
        /// <summary>
        /// Answer for the page currently shown. CollectAnswer replaces it, and it is passed to the
        /// helper on changes.
        /// </summary>
        private List<string> mAnswer = new List<string>();
        private List<View> mInputViews;
        private bool mIsDatePickerUp = false;
        private bool mDoneQuestionSetup = false;

        private int mCurrentPickingViewTag;
        private Android.Net.Uri mCurrentPicURI;
        /// <summary>
        /// Both dictionaries are keyed by question id and hold one entry per photo slot. The
        /// strings are base64 JPEG bytes and the bitmaps are decoded copies of the same data. Empty
        /// slots are null.
        /// </summary>
        private Dictionary<long, string[]> mSelectedPhotosStr;
        private Dictionary<long, Bitmap[]> mSelectedPhotos;

        long FormWizardDelegate.CurrentFormQuestionId
        {
            get { return mQuestionId; }
            set { mQuestionId = value; }
        }

        List<string> FormWizardDelegate.CurrentPageAnswer
        {
            get { return mAnswer; }
        }

        public static void OpenActivity(Context pCtx, long pFormDataId)
        {
            var intent = new Intent(pCtx, typeof(FormWizardActivity));
            intent.PutExtra("formDataId", pFormDataId);
            pCtx.StartActivity(intent);
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            RegisterSubclass(this);

            SetContentView(Resource.Layout.form_layout);

            mFormDataId = Intent.Extras.GetLong("formDataId");

            var theme = TelleLioApp.Theme;

            var toolbar = FindViewById<AndroidX.AppCompat.Widget.Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar (toolbar);
            toolbar.Title = "";

            ThemeTextView tvNavTitle = FindViewById<ThemeTextView>(Resource.Id.tv_title);
            tvNavTitle.Type = LabelType.Subtitle;
            tvNavTitle.Text = "";

            ThemeHelper.SetViewColors(
                          this, theme.NavBarColor,
                          theme.NavBarTextColor,
                          toolbar, false);

            mSVContainer = FindViewById<ScrollView>(Resource.Id.sv_form_container);
            mLLContainer = FindViewById<LinearLayout>(Resource.Id.ll_form_container);
            mLLButtons = FindViewById<LinearLayout>(Resource.Id.ll_buttons);
            mLLNavigationButtons = FindViewById<LinearLayout>(Resource.Id.ll_navigation_buttons);
            mBtnNext = FindViewById<LoadingButton>(Resource.Id.btn_next);
            mBtnPrevious = FindViewById<LoadingButton>(Resource.Id.btn_previous);
            mLLPostFormButtons = FindViewById<LinearLayout>(Resource.Id.ll_post_form_buttons);
            mBtnSaveAndExit = FindViewById<LoadingButton>(Resource.Id.btn_save_exit);
            mBtnSubmit = FindViewById<LoadingButton>(Resource.Id.btn_submit);

            mLLProgressContainer = FindViewById<LinearLayout>(Resource.Id.ll_progress_container);
            mProgressView = new ProgressContainerView(this);
            mLLProgressContainer.AddView(mProgressView);
            mLLProgressContainer.Visibility = ViewStates.Gone;

            mBtnNext.Text = AppLocalization.Labels.common_next.ToLower();
            mBtnNext.IsPrimary = true;
            mBtnPrevious.Text = AppLocalization.Labels.common_previous.ToLower();
            mBtnSaveAndExit.Text = AppLocalization.Labels.common_saveAndExit.ToLower();
            mBtnSubmit.Text = AppLocalization.Labels.common_submit.ToLower();
            mBtnSubmit.IsPrimary = true;

            // Navigation buttons stay hidden until the helper decides which ones apply to the
            // first page.
            mBtnSaveAndExit.Visibility = ViewStates.Invisible;
            mBtnNext.Visibility = ViewStates.Invisible;
            mBtnPrevious.Visibility = ViewStates.Invisible;
            mBtnSubmit.Visibility = ViewStates.Gone;

            // Each handler first snapshots the current page into mAnswer on the UI thread. The
            // helper then works on a pool thread, where the input views must not be read. The
            // loading dialog is dismissed only after the awaited call returns.
            mBtnNext.Click += (s, e) =>
            {
                CollectAnswer();

                var progress = StaticHelper.GetLoadingDialog(this);
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    await mFormHelper.GoNext();
                    RunOnUiThread(new Action(() =>
                    {
                        progress.Dismiss();
                    }));
                });
            };

            mBtnPrevious.Click += (s, e) =>
            {
                CollectAnswer();

                var progress = StaticHelper.GetLoadingDialog(this);
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    await mFormHelper.GoPrevious();
                    RunOnUiThread(new Action(() =>
                    {
                        progress.Dismiss();
                    }));
                });
            };

            mBtnSaveAndExit.Click += (s, e) =>
            {
                CollectAnswer();

                var progress = StaticHelper.GetLoadingDialog(this);
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    // The error callback shows an alert that closes the screen once acknowledged.
                    // The loading dialog is dismissed in either case.
                    await mFormHelper.SaveAndExit(TelleLioApp.Auth, TelleLioApp.Auth.UserId, (error) =>
                    {
                        RunOnUiThread(new Action(() =>
                        {
                            ActivityExtensions.Alert(this, Labels.common_failedToSave, error, () =>
                            {
                                Finish();
                            });
                        }));
                    });

                    RunOnUiThread(new Action(() =>
                    {
                        progress.Dismiss();
                    }));
                });
            };

            mBtnSubmit.Click += (s, e) =>
            {
                CollectAnswer();

                var progress = StaticHelper.GetLoadingDialog(this);
                ThreadPool.QueueUserWorkItem(async (state) =>
                {
                    // On success, the thank-you alert closes the screen. On failure, the user
                    // stays on the form so they can retry.
                    await mFormHelper.Submit(TelleLioApp.Auth, TelleLioApp.Auth.UserId, () =>
                    {
                        RunOnUiThread(() =>
                        {
                            ActivityExtensions.Alert(this, Labels.common_submitted, string.Format(Messages.form_complete_thankYou, mFormHelper.mForm.FormName), () =>
                            {
                                Finish();
                            });
                        });
                    }, (error) =>
                    {
                        RunOnUiThread(() =>
                        {
                            ActivityExtensions.Alert(this, Labels.common_failedToSubmit, error, () =>
                            {
                            });
                        });
                    });

                    RunOnUiThread(new Action(() =>
                    {
                        progress.Dismiss();
                    }));
                });
            };

            var startProgress = StaticHelper.GetLoadingDialog(this);
            ThreadPool.QueueUserWorkItem(async (state) =>
            {
                // FormHelper is loaded off the UI thread. Every button handler dereferences
                // mFormHelper, and the hidden buttons keep them from being pressed before it is
                // set.
                mFormHelper = await FormHelper.GetInstance(this, mFormDataId, true);

                RunOnUiThread(new Action(() =>
                {
                    tvNavTitle.Text = mFormHelper.mForm.FormName;

                    // One slot array per photo question is built up front. Photos already posted
                    // are decoded here so that revisiting a page, or resuming a saved form, shows
                    // them. When NumberOfPhotos is unset, one slot is allocated.
                    var photoUploaderQuestions = mFormHelper.mQuestions.Where(x => x.AnswerTypeEnum == SharedCore.Enums.FormAnswerType.PhotoUpload).ToList();
                    mSelectedPhotos = new Dictionary<long, Bitmap[]>();
                    mSelectedPhotosStr = new Dictionary<long, string[]>();
                    if (photoUploaderQuestions.Count > 0)
                    {
                        foreach (var photoUploaderQuestion in photoUploaderQuestions)
                        {
                            if (!mSelectedPhotosStr.ContainsKey(photoUploaderQuestion.QuestionId))
                            {
                                mSelectedPhotosStr.Add(photoUploaderQuestion.QuestionId, new string[photoUploaderQuestion.NumberOfPhotos.GetValueOrDefault(1)]);
                            }
                            if (!mSelectedPhotos.ContainsKey(photoUploaderQuestion.QuestionId))
                            {
                                mSelectedPhotos.Add(photoUploaderQuestion.QuestionId, new Bitmap[photoUploaderQuestion.NumberOfPhotos.GetValueOrDefault(1)]);
                            }

                            // photoIndex advances even when an entry fails to decode, so each
                            // posted photo keeps its position. An entry that fails to decode
                            // leaves its slot null. Entries beyond the allocated slots throw, and
                            // the catch below logs them.
                            var photoIndex = 0;
                            foreach (var photoJson in photoUploaderQuestion.PostedAnswer)
                            {
                                try
                                {
                                    // Posted answers are base64 JPEG bytes, the same form
                                    // OnActivityResult stores in mSelectedPhotosStr.
                                    var postedBytes = Convert.FromBase64String(photoJson);
                                    var photo = BitmapFactory.DecodeByteArray(postedBytes, 0, postedBytes.Length);
                                    mSelectedPhotosStr[photoUploaderQuestion.QuestionId][photoIndex] = photoJson;
                                    mSelectedPhotos[photoUploaderQuestion.QuestionId][photoIndex] = photo;
                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                                photoIndex++;
                            }
                        }
                    }

                    // The form starts only after the photo dictionaries exist, because the photo
                    // page reads them. Save-and-exit becomes visible only once a form is loaded.
                    mFormHelper.StartForm();
                    mBtnSaveAndExit.Visibility = ViewStates.Visible;
                    startProgress.Dismiss();
                }));
            });
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        void AnswerChanged(object sender, EventArgs args)
        {
            // This runs only when the current page has inputs and has finished building. Setting
            // Checked or Text while building fires CheckedChange and AfterTextChanged, and those
            // early events would otherwise push half-built answers to the helper.
            if (mInputViews != null && mInputViews.Count > 0 && mDoneQuestionSetup)
            {
                CollectAnswer();
                mFormHelper.AnswerChanged(mQuestionId, mAnswer);
            }
        }

        /// <summary>
        /// Rebuilds mAnswer from scratch out of the views in mInputViews, in their order. Empty
        /// text and unchecked boxes add nothing, so a blank page yields an empty list, never a list
        /// holding empty strings.
        /// </summary>
        void CollectAnswer()
        {
            mAnswer = new List<string>();
            if (mInputViews != null)
            {
                for (int c = 0; c < mInputViews.Count; c++)
                {
                    View item = mInputViews[c];
                    if (item is EditText)
                    {
                        // The "other" field after the last radio counts only through that radio.
                        if (c > 0 && c == mInputViews.Count - 1 && mInputViews[c - 1] is RadioButton)
                        {
                            continue;
                        }
                        EditText input = item as EditText;
                        if(!string.IsNullOrEmpty(input.Text)){
                            mAnswer.Add(input.Text);
                        }
                    }
                    else if(item is CheckBox)
                    {
                        CheckBox checkbox = item as CheckBox;
                        if(checkbox.Checked)
                        {
                            mAnswer.Add(checkbox.Text);
                        }
                    }
                    else if(item is RadioButton){
                        RadioButton radioButton = item as RadioButton;
                        if(radioButton.Checked){
                            // On a single-select page, a last input view that is an EditText marks
                            // the "other" layout. In that case the checked "other" radio, just
                            // before it, contributes the text of that field instead of its label.
                            if(mInputViews.Count > 1 && c == mInputViews.Count - 2 && mInputViews[mInputViews.Count - 1] is EditText){
                                EditText input = mInputViews[mInputViews.Count - 1] as EditText;
                                mAnswer.Add(input.Text);
                            }else{
                                mAnswer.Add(radioButton.Text);
                            }
                        }
                    }
                    else if(item is LinearLayout){
                        // Checkbox containers come from CreateCheckboxInput. A container with one
                        // child is a plain option, so its label is the answer. A container with
                        // two children is the "other" option: the checkbox label is left out, and
                        // only the text typed in the field counts.
                        LinearLayout LL = item as LinearLayout;
                        if(LL.ChildCount > 0){
                            bool hasInputSelection = false;
                            for(int c3 = 0; c3 < LL.ChildCount; c3++){
                                View subItem = LL.GetChildAt(c3);
                                if(subItem is CheckBox){
                                    CheckBox checkbox = subItem as CheckBox;
                                    if(checkbox.Checked){
                                        hasInputSelection = true;
                                        if(LL.ChildCount == 1){
                                            mAnswer.Add(checkbox.Text);
                                        }
                                    }
                                }else if(subItem is RadioButton){
                                    RadioButton radioButton = subItem as RadioButton;
                                    if(radioButton.Checked){
                                        hasInputSelection = true;
                                        if(LL.ChildCount == 1){
                                            mAnswer.Add(radioButton.Text);
                                        }
                                    }
                                }
                                // The free-text field counts only when it comes after a checked
                                // box in the same container and is not empty. For example, an
                                // unchecked "other" box with typed text adds nothing.
                                if(c3 > 0 && subItem is EditText){
                                    if(hasInputSelection){
                                        EditText input = subItem as EditText;
                                        if(!string.IsNullOrEmpty(input.Text)){
                                            mAnswer.Add(input.Text);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else if (item is ImageView)
                    {
                        ImageView imageView = item as ImageView;
                        // Image view tags are 1-based, so tag 1 reads slot 0. The length check
                        // skips tags beyond the slots allocated for this question.
                        if (mSelectedPhotosStr != null && mSelectedPhotosStr.ContainsKey(mQuestionId) && mSelectedPhotosStr[mQuestionId].Length > (int)imageView.Tag - 1)
                        {
                            var photoAsJson = mSelectedPhotosStr[mQuestionId][(int)imageView.Tag - 1];
                            if (!string.IsNullOrEmpty(photoAsJson))
                            {
                                mAnswer.Add(photoAsJson);
                            }
                        }
                    }
                }
            }
        }

        private TextView CreateQuestionPrompt(string pTextPrompt, bool pShowRequired)
        {
            var promptLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            promptLayoutParams.SetMargins(0, 0, 0, (int)StaticHelper.ConvertDpToPixels(10, this));

            var builder = new SpannableStringBuilder();
            var styledPrompt = new SpannableString(pTextPrompt);
            styledPrompt.SetSpan(new ForegroundColorSpan(Color.Black), 0, styledPrompt.Length(), 0);
            styledPrompt.SetSpan(new CustomTypefaceSpan(TelleLioApp.Theme.SubtitleFont), 0, styledPrompt.Length(), 0);
            builder.Append(styledPrompt);

            if (pShowRequired)
            {
                var styledAsterisk = new SpannableString(" * ");
                styledAsterisk.SetSpan(new ForegroundColorSpan(Color.Red), 0, styledAsterisk.Length(), 0);
                builder.Append(styledAsterisk);
            }

            return new TextView(this) { LayoutParameters = promptLayoutParams, TextFormatted = builder };
        }

        private EditText CreateTextInput(List<string> pAnswer, Android.Text.InputTypes pInputType)
        {
            var inputLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);

            EditText textInput = new EditText(this);
            textInput.InputType = pInputType;
            // Both multi-line input types end up as TextVariationLongMessage with a fixed 200dp
            // box showing ten lines. Every other type uses wrap-content height.
            if(pInputType == Android.Text.InputTypes.TextFlagMultiLine ||
               pInputType == Android.Text.InputTypes.TextVariationLongMessage)
            {
                textInput.InputType = Android.Text.InputTypes.TextVariationLongMessage;
                textInput.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)StaticHelper.ConvertDpToPixels(200, this));
                textInput.SetLines(10);
            }
            else
            {
                textInput.LayoutParameters = inputLayoutParams;
            }
            textInput.TextSize = TelleLioApp.Theme.TextFontSize;
            textInput.SetTypeface(TelleLioApp.Theme.TextFont, TypefaceStyle.Normal);
            // Sets the size again in pixels, converted from the theme's dp value. This overrides
            // the TextSize assignment a few lines above.
            textInput.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(TelleLioApp.Theme.TextFontSize, this));
            // Seeds mAnswer with the stored answer so it reflects the prefilled text before any
            // edit. Only the first stored value is shown.
            if(pAnswer != null && pAnswer.Count > 0){
                mAnswer = pAnswer;
                textInput.Text = pAnswer.First();
            }
            textInput.AfterTextChanged += AnswerChanged;
            return textInput;
        }

        /// <summary>
        /// Returns a vertical container rather than a bare CheckBox. CollectAnswer relies on the
        /// child count: one child is a plain option, while two children are the "other" checkbox
        /// followed by its text field.
        /// </summary>
        private LinearLayout CreateCheckboxInput(string pOption, bool pIsSelected, bool pIsOpenText = false)
        {
            var inputLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            inputLayoutParams.SetMargins(0, 0, 0, 10);

            LinearLayout container = new LinearLayout(this);
            container.LayoutParameters = inputLayoutParams;
            container.Orientation = Orientation.Vertical;
            CheckBox checkbox = new CheckBox(this);
            checkbox.Checked = pIsSelected;
            checkbox.LayoutParameters = inputLayoutParams;
            checkbox.TextSize = TelleLioApp.Theme.TextFontSize;
            checkbox.SetTypeface(TelleLioApp.Theme.SubtitleFont, TypefaceStyle.Normal);
            checkbox.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(TelleLioApp.Theme.TextFontSize, this));
            if (pIsOpenText)
            {
                checkbox.LayoutParameters = inputLayoutParams;
                // For the "other" option, the checkbox shows the localized label, and pOption
                // becomes the prefilled typed value.
                checkbox.Text = AppLocalization.Labels.common_other_specify;
                EditText input = new EditText(this);
                input.LayoutParameters = inputLayoutParams;
                input.Text = pOption;
                input.TextSize = TelleLioApp.Theme.TextFontSize;
                input.SetTypeface(TelleLioApp.Theme.TextFont, TypefaceStyle.Normal);
                input.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(TelleLioApp.Theme.TextFontSize, this));
                container.AddView(checkbox);
                container.AddView(input);
                input.AfterTextChanged += AnswerChanged;
            }
            else
            {
                checkbox.Text = pOption;
                container.AddView(checkbox);
            }
            checkbox.CheckedChange += AnswerChanged;
            return container;
        }

        private RadioButton CreateRadioInput(string pOption, bool pIsSelected)
        {
            var inputLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);
            inputLayoutParams.SetMargins(0, 0, 0, 10);

            RadioButton radioButton = new RadioButton(this);
            radioButton.Checked = pIsSelected;
            radioButton.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
            radioButton.Text = pOption;
            radioButton.TextSize = TelleLioApp.Theme.TextFontSize;
            radioButton.SetTypeface(TelleLioApp.Theme.SubtitleFont, TypefaceStyle.Normal);
            radioButton.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(TelleLioApp.Theme.TextFontSize, this));
            radioButton.CheckedChange += AnswerChanged;
            return radioButton;
        }

        void FormWizardDelegate.AddItem_Text(string pText)
        {
            RunOnUiThread(new Action(() =>
            {
                var textView = new ThemeTextView(this);
                var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                textView.SetTextColor(Color.Black);
                layoutParams.SetMargins(0, 0, 0, 10);
                textView.LayoutParameters = layoutParams;
                textView.Text = pText;
                mLLContainer.AddView(textView);
            }));
        }

        void FormWizardDelegate.AddItem_Title(string pText)
        {
            RunOnUiThread(new Action(() =>
            {
                var textView = new ThemeTextView(this);
                var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutParams.SetMargins(0, 0, 0, 10);
                textView.SetTextColor(Color.Black);
                textView.LayoutParameters = layoutParams;
                textView.Text = pText;
                textView.Type = LabelType.Subtitle;
                mLLContainer.AddView(textView);
            }));
        }

        void FormWizardDelegate.AddQuestionItem_Text(string pTextPrompt, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                // Clearing the flag first suppresses AnswerChanged while inputs are created and
                // prefilled. The flag is set again once the page is complete.
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));
                var input = CreateTextInput(pAnswer, Android.Text.InputTypes.TextVariationLongMessage);
                input.SetSingleLine(false);
                input.SetBackgroundColor(ThemeHelper.GetColorWithAlpha(Color.LightGray, 0.2f));
                input.Background = GetDrawable(Resource.Drawable.edit_text_style);
                input.SetPadding(20, 20, 20, 20);
                input.Gravity = GravityFlags.Top;
                mInputViews.Add(input);
                mLLContainer.AddView(input);
                mDoneQuestionSetup = true;
            }));
        }

        void FormWizardDelegate.AddQuestionItem_DatePicker(string pTextPrompt, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));
                // Input type Null keeps the soft keyboard from opening, so the date can only be
                // set through the picker.
                var input = CreateTextInput(pAnswer, Android.Text.InputTypes.Null);
                input.Touch += (s, e) =>
                {
                    // A single tap delivers several touch events. This flag keeps one picker open
                    // at a time, and both the set and cancel callbacks reset it.
                    if (!mIsDatePickerUp)
                    {
                        mIsDatePickerUp = true;
                        DatePickerFragment.NewInstance((time) =>
                        {
                            // The date is stored as text with the full month name, a two-digit day
                            // and a four-digit year. It is then collected like any other text
                            // answer.
                            input.Text = time.ToString("MMMM dd, yyyy");
                            mIsDatePickerUp = false;
                        }, () =>
                        {
                            mIsDatePickerUp = false;
                        }).Show(FragmentManager, DatePickerFragment.TAG);
                    }
                };
                mInputViews.Add(input);
                mLLContainer.AddView(input);
                mDoneQuestionSetup = true;
            }));
        }

        void FormWizardDelegate.AddQuestionItem_MultiSelect(string pTextPrompt, List<string> pOptions, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));
                foreach (var optionItem in pOptions)
                {
                    var checkBox = CreateCheckboxInput(optionItem, pAnswer.Contains(optionItem));
                    mInputViews.Add(checkBox);
                    mLLContainer.AddView(checkBox);
                }
                mDoneQuestionSetup = true;
            }));
        }

        void FormWizardDelegate.AddQuestionItem_MultiSelectOther(string pTextPrompt, List<string> pOptions, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));

                foreach (var optionItem in pOptions)
                {
                    var checkBox = CreateCheckboxInput(optionItem, pAnswer.Contains(optionItem));
                    mInputViews.Add(checkBox);
                    mLLContainer.AddView(checkBox);
                }

                var isOtherSelected = false;
                var otherValue = "";
                if (pAnswer != null && pAnswer.Count > 0)
                {
                    // Any stored answer that does not match a listed option is taken as the
                    // "other" text. Only the first such value is shown.
                    var possibleOtherAnswers = pAnswer.Where(x => !pOptions.Contains(x)).ToList();
                    if (possibleOtherAnswers.Count > 0)
                    {
                        isOtherSelected = true;
                        otherValue = possibleOtherAnswers.First();
                    }
                }

                var otherCheckbox = CreateCheckboxInput(otherValue, isOtherSelected, true);
                mInputViews.Add(otherCheckbox);
                mLLContainer.AddView(otherCheckbox);
                mDoneQuestionSetup = true;
            }));
        }

        void FormWizardDelegate.AddQuestionItem_SingleSelect(string pTextPrompt, List<string> pOptions, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));
                var radioLayout = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent)
                {
                };

                RadioGroup radioGroup = new RadioGroup(this);
                radioGroup.LayoutParameters = radioLayout;

                var selectedValue = "";
                if(pAnswer != null && pAnswer.Count > 0){
                    selectedValue = pAnswer.First();
                }

                // Radio buttons get explicit sequential ids starting at 1001. The RadioGroup needs
                // distinct ids to keep one button checked at a time.
                var i = 1001; 
                foreach(var optionItem in pOptions){
                    var radioButton = CreateRadioInput(optionItem, selectedValue.Equals(optionItem));
                    radioButton.Id = i++;
                    mInputViews.Add(radioButton);
                    radioGroup.AddView(radioButton);
                }

                mLLContainer.AddView(radioGroup);
                mDoneQuestionSetup = true;
            }));
        }

        void FormWizardDelegate.AddQuestionItem_SingleSelectOther(string pTextPrompt, List<string> pOptions, bool pShowRequired, List<string> pAnswer)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));

                RadioGroup radioGroup = new RadioGroup(this);
                radioGroup.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

                var selectedValue = "";
                if (pAnswer != null && pAnswer.Count > 0)
                {
                    selectedValue = pAnswer.First();
                }

                var i = 1001;
                foreach (var optionItem in pOptions)
                {
                    var radioButton = CreateRadioInput(optionItem, selectedValue.Equals(optionItem));
                    radioButton.Id = i++;
                    mInputViews.Add(radioButton);
                    radioGroup.AddView(radioButton);
                }

                // The "other" radio starts checked only when a stored answer exists and matches
                // none of the listed options.
                var isOtherSelected = !string.IsNullOrEmpty(selectedValue) && !pOptions.Contains(selectedValue);
                var otherValue = isOtherSelected ? selectedValue : "";

                RadioButton otherRadioButton = CreateRadioInput(AppLocalization.Labels.common_other_specify, isOtherSelected);
                otherRadioButton.Id = i++;
                radioGroup.AddView(otherRadioButton);

                EditText input = new EditText(this);
                input.LayoutParameters = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                input.Text = otherValue;
                input.TextSize = TelleLioApp.Theme.TextFontSize;
                input.SetTypeface(TelleLioApp.Theme.TextFont, TypefaceStyle.Normal);
                input.SetTextSize(Android.Util.ComplexUnitType.Px, StaticHelper.ConvertDpToPixels(TelleLioApp.Theme.TextFontSize, this));
                // The "other" radio is added before its text field, so the field is always the
                // last input view. CollectAnswer detects this page layout from that order.
                mInputViews.Add(otherRadioButton);
                mInputViews.Add(input);

                mLLContainer.AddView(radioGroup);
                mLLContainer.AddView(input);
                input.AfterTextChanged += AnswerChanged;
                mDoneQuestionSetup = true;
            }));
        }

        /// <summary>
        /// Builds one tappable image slot per allowed photo. An empty slot shows a placeholder, and
        /// a slot that has a photo shows it.
        /// </summary>
        void FormWizardDelegate.AddQuestionItem_PhotoUploader(string pTextPrompt, bool pShowRequired, long pNumberOfPhotos)
        {
            RunOnUiThread(new Action(() =>
            {
                mDoneQuestionSetup = false;
                mInputViews = new List<View>();
                mLLContainer.AddView(CreateQuestionPrompt(pTextPrompt, pShowRequired));
                var layoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.WrapContent);
                layoutParams.SetMargins(0, 0, 0, 10);
                LinearLayout LL = new LinearLayout(this);
                LL.LayoutParameters = layoutParams;
                LL.Orientation = Orientation.Vertical;
                for (int i = 1; i <= pNumberOfPhotos; i++)
                {
                    ImageView imageView = new ImageView(this);
                    var itemLayoutParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, (int)StaticHelper.ConvertDpToPixels(200, this));
                    itemLayoutParams.SetMargins(0, 20, 0, 20);
                    itemLayoutParams.Weight = 1;
                    imageView.LayoutParameters = itemLayoutParams;
                    imageView.Background = GetDrawable(Resource.Drawable.edit_text_style);
                    imageView.SetImageDrawable(GetDrawable(Resource.Drawable.broken_image));
                    imageView.SetScaleType(ImageView.ScaleType.CenterInside);
                    // The tag is the 1-based slot number. The id is VIEW_ID_IMAGEVIEW plus that
                    // number (for example 2001 + 1 = 2002), which lets OnActivityResult find the
                    // view again after the picker returns.
                    imageView.Tag = i;
                    imageView.Id = (int)(VIEW_ID_IMAGEVIEW + i);
                    imageView.Enabled = true;
                    imageView.Clickable = true;
                    imageView.Click += (s, e) =>
                    {
                        SetRequestPhoto(imageView, null);
                    };
                    // mQuestionId is read here to restore photos. It must already hold this page's
                    // question before this runs.
                    if (mSelectedPhotos != null && mSelectedPhotos.ContainsKey(mQuestionId) && mSelectedPhotos[mQuestionId].ElementAtOrDefault(i - 1) != null)
                    {
                        imageView.SetImageBitmap(mSelectedPhotos[mQuestionId].ElementAtOrDefault(i - 1));
                    }
                    mInputViews.Add(imageView);
                    LL.AddView(imageView);
                }
                mLLContainer.AddView(LL);
                mDoneQuestionSetup = true;
            }));
        }

        void SetRequestPhoto(object sender, EventArgs e)
        {
            RunOnUiThread(new Action(() =>
            {
                // Records which slot is being filled. The camera and gallery results arrive later
                // in OnActivityResult, which uses this value to find the view and the array index.
                this.mCurrentPickingViewTag = (int)(sender as ImageView).Tag;
                var alert = new AlertDialog.Builder(this).Create();
                alert.SetTitle(AppLocalization.Labels.common_sendAPhoto);
                alert.SetMessage(AppLocalization.Labels.common_selectAnOption);
                alert.SetButton(AppLocalization.Labels.common_takeAPhoto, (c, ev) =>
                {
                    if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Permission.Granted)
                    {
                        StartCameraIntent();
                    }
                    else
                    {
                        // The permission request reuses the camera request code.
                        // OnRequestPermissionsResult then starts the camera when access is
                        // granted.
                        RequestPermissions(new[] { Android.Manifest.Permission.Camera }, RESULT_CAPTURE_CAMERA);
                    }
                });
                alert.SetButton2(AppLocalization.Labels.common_sendFromLibrary, (c, ev) =>
                {
                    var choiceIntent = new Intent();
                    choiceIntent.SetType("image/*");
                    choiceIntent.SetAction(Intent.ActionGetContent);
                    this.StartActivityForResult(Intent.CreateChooser(choiceIntent, AppLocalization.Labels.common_sendFromLibrary), RESULT_PICK_IMAGE);
                });
                alert.SetButton3(AppLocalization.Labels.common_cancelBtn, (c, ev) => { });
                alert.Show();
            }));
        }

        public void StartCameraIntent()
        {
            try
            {
                var intent = new Intent(Android.Provider.MediaStore.ActionImageCapture);
                // The photo is written to a new uniquely named file under the app's external files
                // folder. The camera app gets a FileProvider uri for writing, while mCurrentPicURI
                // keeps a file uri whose Path is read back later.
                Java.IO.File storageDir = new Java.IO.File(GetExternalFilesDir(null), "Forms");
                storageDir.Mkdir();
                var file = new Java.IO.File(storageDir, System.Guid.NewGuid().ToString() + ".jpeg");
                file.CreateNewFile();
                mCurrentPicURI = Android.Net.Uri.FromFile(file);
                var uri = FileProvider.GetUriForFile(this, PackageName + ".FileProvider", file);
                intent.PutExtra(Android.Provider.MediaStore.ExtraOutput, uri);
                // At API level 19 and below, write access to the uri is granted explicitly to
                // every app that can handle the capture intent. Newer versions pass the grant
                // through the intent flag.
                if ((int)Android.OS.Build.VERSION.SdkInt <= 19)
                {
                    IList<ResolveInfo> resInfoList = this.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);
                    foreach (ResolveInfo resolveInfo in resInfoList)
                    {
                        string packageName = resolveInfo.ActivityInfo.PackageName;
                        this.GrantUriPermission(packageName, uri, ActivityFlags.GrantWriteUriPermission);
                    }
                }
                else
                {
                    intent.AddFlags(ActivityFlags.GrantWriteUriPermission);
                }
                this.StartActivityForResult(intent, RESULT_CAPTURE_CAMERA);
            }
            catch (Exception e)
            {
                // Any failure while preparing the file or starting the camera offers to open this
                // app's system settings page, so that permissions can be changed there.
                MasterLogger.LogMsg(e);
                this.Alert(Labels.common_could_not_start_camera, Messages.common_allow_camera_storage_permission, () =>
                {
                    StartActivity(new Intent(Android.Provider.Settings.ActionApplicationDetailsSettings, Android.Net.Uri.Parse("package:" + Android.App.Application.Context.PackageName)));
                });
            }
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
        {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            // Only a single granted camera permission for the camera request code starts the
            // camera. Denial does nothing.
            if (grantResults.Length == 1 && grantResults[0] == Permission.Granted && requestCode == RESULT_CAPTURE_CAMERA)
            {
                StartCameraIntent();
            }
        }

        protected override void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            try
            {
                // A cancelled or failed pick leaves the slot unchanged. Exceptions are only
                // written to the console, so a failed decode leaves the slot as it was.
                if (resultCode == Result.Ok)
                {
                    if (requestCode == RESULT_CAPTURE_CAMERA)
                    {
                        // The captured file is loaded scaled to the screen size before being shown
                        // and stored.
                        int height = Resources.DisplayMetrics.HeightPixels;
                        int width = Resources.DisplayMetrics.WidthPixels;
                        using (var bitmap = StaticHelper.LoadAndResizeBitmap(mCurrentPicURI.Path, width, height))
                        {
                            ImageView imageView = (ImageView)mLLContainer.FindViewById(VIEW_ID_IMAGEVIEW + mCurrentPickingViewTag);
                            imageView.SetImageBitmap(bitmap);
                            byte[] bitmapData;
                            using (MemoryStream bitmapStream = new MemoryStream())
                            {
                                // Photos are re-encoded as JPEG at quality 50. The stored bitmap
                                // and the base64 answer both come from these same bytes, so the
                                // preview matches what gets uploaded.
                                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, bitmapStream);
                                bitmapData = bitmapStream.ToArray();
                            }
                            mSelectedPhotos[mQuestionId][mCurrentPickingViewTag - 1] = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
                            mSelectedPhotosStr[mQuestionId][mCurrentPickingViewTag - 1] = Convert.ToBase64String(bitmapData);
                            // Passes the new photo to the helper as an answer change, the same
                            // path that text and checkbox edits take.
                            AnswerChanged(imageView, null);
                        }
                    }
                    else
                    {
                        // Gallery picks are read through the content resolver, because the uri may
                        // not be a file path. The full-size bitmap is compressed, and the view
                        // gets a copy scaled to the screen.
                        var uri = data.Data;
                        using (var stream = Android.App.Application.Context.ContentResolver.OpenInputStream(uri))
                        using (var bitmap = BitmapFactory.DecodeStream(stream))
                        {
                            byte[] bitmapData;
                            using (MemoryStream bitmapStream = new MemoryStream())
                            {
                                bitmap.Compress(Bitmap.CompressFormat.Jpeg, 50, bitmapStream);
                                bitmapData = bitmapStream.ToArray();
                            }
                            ImageView imageView = (ImageView)mLLContainer.FindViewById(VIEW_ID_IMAGEVIEW + mCurrentPickingViewTag);
                            int height = Resources.DisplayMetrics.HeightPixels;
                            int width = Resources.DisplayMetrics.WidthPixels;
                            imageView.SetImageBitmap(ImageHelper.ScaleDownBitmap(bitmap, width, height));
                            mSelectedPhotos[mQuestionId][mCurrentPickingViewTag - 1] = BitmapFactory.DecodeByteArray(bitmapData, 0, bitmapData.Length);
                            mSelectedPhotosStr[mQuestionId][mCurrentPickingViewTag - 1] = Convert.ToBase64String(bitmapData);
                            AnswerChanged(imageView, null);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
            }
        }

        void FormWizardDelegate.ClearScreen()
        {
            RunOnUiThread(new Action(() =>
            {
                // Resets the answer along with the views, so nothing from the previous page
                // carries over before the next page is built.
                mAnswer = new List<string>();
                mLLContainer.RemoveAllViews();
            }));
        }

        void FormWizardDelegate.ExitWizard()
        {
            RunOnUiThread(new Action(() =>
            {
                Finish();
            }));
        }

        void FormWizardDelegate.ToggleNextButton(bool pShow)
        {
            RunOnUiThread(new Action(() =>
            {
                // Next and Previous use Invisible so they keep their space in the button row.
                // Save-and-exit and Submit below use Gone and free theirs.
                if (pShow)
                {
                    mBtnNext.Visibility = ViewStates.Visible;
                }
                else
                {
                    mBtnNext.Visibility = ViewStates.Invisible;
                }
            }));
        }

        void FormWizardDelegate.TogglePreviousButton(bool pShow)
        {
            RunOnUiThread(new Action(() =>
            {
                if (pShow)
                {
                    mBtnPrevious.Visibility = ViewStates.Visible;
                }
                else
                {
                    mBtnPrevious.Visibility = ViewStates.Invisible;
                }
            }));
        }

        void FormWizardDelegate.ToggleSaveAndExitButton(bool pShow)
        {
            RunOnUiThread(new Action(() =>
            {
                if (pShow)
                {
                    mBtnSaveAndExit.Visibility = ViewStates.Visible;
                }
                else
                {
                    mBtnSaveAndExit.Visibility = ViewStates.Gone;
                }
            }));
        }

        void FormWizardDelegate.ToggleSubmitButton(bool pShow)
        {
            RunOnUiThread(new Action(() =>
            {
                if (pShow)
                {
                    mBtnSubmit.Visibility = ViewStates.Visible;
                }
                else
                {
                    mBtnSubmit.Visibility = ViewStates.Gone;
                }
            }));
        }

        void FormWizardDelegate.BeginUploadProgress()
        {
            // These upload methods block the calling thread until the UI thread has applied the
            // change, so the caller carries on only after the progress view reflects the new
            // state.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            RunOnUiThread(new Action(() =>
            {
                mProgressView.ShowProgress(Labels.common_uploadPhotos);
                mLLProgressContainer.Visibility = ViewStates.Visible;
                tcs.TrySetResult(true);
            }));
            tcs.Task.Wait();
        }

        void FormWizardDelegate.ShowCurrentUploadProgress(double pCurrentProgress)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            RunOnUiThread(new Action(() =>
            {
                // Progress arrives as a fraction and is shown as a percentage, for example 0.42
                // becomes 42.
                mProgressView.SetProgress((int)(pCurrentProgress * 100), true);
                tcs.TrySetResult(true);
            }));
            tcs.Task.Wait();
        }

        void FormWizardDelegate.HideUploadProgress()
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>();
            RunOnUiThread(new Action(() =>
            {
                // Hiding the progress view also collapses its container, restoring the state it
                // had when the screen was created.
                if (mProgressView != null)
                {
                    mProgressView.FinishProgress();
                }
                mLLProgressContainer.Visibility = ViewStates.Gone;
                tcs.TrySetResult(true);
            }));
            tcs.Task.Wait();
        }
    }
}
