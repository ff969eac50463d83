/*
 * Drives a page-by-page form wizard and a read-only summary for one filled-in form, and sends its
 * answers to the server. The static GetInstance overloads build the page list either from server
 * objects or from the local store, pass it through GetQuestions, and hand it to one of two
 * constructors, each of which sets one delegate. The wizard runs StartForm, then GoNext and
 * GoPrevious, which save the answer on screen and skip follow-up pages whose trigger answer is
 * absent; AnswerChanged and SaveLocalAnswer keep PostedAnswer and PhotoAnswers in step.
 * SaveAndExit and Submit chain PostAnswers, then photo uploads, then (for Submit) the final submit
 * call, each step started only from the previous step's success callback. Upload progress is
 * shared through three private fields that are reset before each photo batch.
 */
using System;
using System.Linq;
using Android.App;
using TelleLio.Models;
using Newtonsoft.Json;
using SharedCore.Enums;
using System.Net.Http;
using Android.Content;
using SharedCore.Domain;
using System.Net.Http.Headers;
using SharedCore.Interfaces;
using System.Threading.Tasks;
using System.Collections.Generic;
using SharedCore.DataServices;
using SharedCore.AuthServices;
using SharedCore.WebServices;
using SharedCore.DataServices.Implementation;
using Java.IO;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;

namespace SharedCore.Helpers
{
    public class FormHelper : WebServiceUploadCallbacks
    {
        /// <summary>
        /// Form header. After a successful post or submit it is replaced by an APPForm built from
        /// the server reply, so later CanWrite and status checks read the server's latest state.
        /// </summary>
        public APPForm mForm;
        /// <summary>
        /// Ordered wizard pages. mCurrentPage indexes into this list, and answers, AnswerId values
        /// and photo rows are stored on its items in place.
        /// </summary>
        public List<APPFormContent> mQuestions;
        /// <summary>
        /// Only one of the two delegates is set, depending on the constructor used. The wizard
        /// methods need an instance built with a FormWizardDelegate, and GetFormSummary needs one
        /// built with a FormSummaryDelegate.
        /// </summary>
        public FormWizardDelegate mWizardDelegate;
        public FormSummaryDelegate mSummaryDelegate;
        /// <summary>
        /// Zero-based index into mQuestions of the page on screen. StartForm sets it to 0, and
        /// GoNext and GoPrevious move it.
        /// </summary>
        public int mCurrentPage;
        /// <summary>
        /// When true, answers, photo ids and server form replies are also written to the local
        /// store. Each GetInstance overload passes a fixed value to the constructor rather than its
        /// pUseDatabase argument: false for the object-based overloads and true for the id-based
        /// ones.
        /// </summary>
        public bool mUseDatabase;
        /// <summary>
        /// Index of the last page: four questions give 3. A null list gives 0 and an empty list
        /// gives -1.
        /// </summary>
        public int mLastSequenceNumber
        {
            get {
                int rvalue = 0;
                if (mQuestions != null) {
                    rvalue = mQuestions.Count - 1;
                }
                return rvalue;
            }
        }

        public int mFirstSequenceNumber
        {
            get {
                return 0;
            }
        }
        /// <summary>
        /// Sum of the byte lengths of the photos queued in the current upload batch. UploadProgress
        /// divides by it to turn byte counts into a fraction of the whole batch.
        /// </summary>
        private long mTotalBytesToStream;
        /// <summary>
        /// Overall progress fraction last sent to the delegate. UploadProgress only ever raises it
        /// during a batch.
        /// </summary>
        private double mCurrentUploadProgress;
        /// <summary>
        /// Fraction reached by files that finished before the file now streaming. UploadProgress
        /// adds it to that file's own fraction.
        /// </summary>
        private double mCompletedUploadProgress;



        /// <summary>
        /// Builds a summary helper from server objects without reading photo rows from the store.
        /// Each entry of pFormData.Content becomes an APPFormContent, and GetQuestions runs with
        /// pUseDatabase false. The helper is created with mUseDatabase false whatever pUseDatabase
        /// holds. The service returned by APPFormService.NewService is not kept.
        /// </summary>
        public static async Task<FormHelper> GetInstance(FormSummaryDelegate pDelegate,
                                                         BIForm pForm,
                                                         BIFormData pFormData,
                                                         bool pUseDatabase = false) {

            await APPFormService.NewService();

            APPForm _form = new APPForm(pForm, pFormData);

            List<APPFormContent> _Questions = new List<APPFormContent>();

            List<APPFormContent> _rawContent = new List<APPFormContent>();

            foreach (var item in pFormData.Content)
            {
                APPFormContent _item = new APPFormContent(pFormData, item);
                _rawContent.Add(_item);
            }

            _Questions = await GetQuestions(pFormData.Id, _rawContent, false);

            return new FormHelper(pDelegate, _form, _Questions, false);
        }

        /// <summary>
        /// Works like the summary overload, except that a caller-supplied pQuestions list is used
        /// as given. GetQuestions is then skipped, so its folding of Title and Text items and its
        /// type filter are not applied to that list.
        /// </summary>
        public static async Task<FormHelper> GetInstance(FormWizardDelegate pDelegate,
                                                 BIForm pForm,
                                                 BIFormData pFormData,
                                                 List<APPFormContent> pQuestions = null,
                                                 bool pUseDatabase = false)
        {

            await APPFormService.NewService();

            APPForm _form = new APPForm(pForm, pFormData);

            List<APPFormContent> _Questions = new List<APPFormContent>();

            if (pQuestions == null)
            {
                List<APPFormContent> _rawContent = new List<APPFormContent>();

                foreach (var item in pFormData.Content)
                {
                    APPFormContent _item = new APPFormContent(pFormData, item);
                    _rawContent.Add(_item);
                }

                _Questions = await GetQuestions(pFormData.Id, _rawContent, false);
            }
            else
            {
                _Questions = pQuestions;
            }

            return new FormHelper(pDelegate, _form, _Questions, false);
        }

        /// <summary>
        /// Loads the form header by FormDataId and its content rows from the local store, sorted on
        /// Sequence, with saved photos attached. The helper it creates writes answers back to that
        /// store.
        /// </summary>
        public static async Task<FormHelper> GetInstance(FormWizardDelegate pDelegate, 
                                                         long pFormDataId, 
                                                         bool pUseDatabase = true) {

            APPFormService db = await APPFormService.NewService();
            APPForm _Form = await db.Get(x => x.FormDataId == pFormDataId);

            List<APPFormContent> _Questions = await FormHelper.GetQuestions(pFormDataId);

            return new FormHelper(pDelegate, _Form, _Questions, true);
        }

        /// <summary>
        /// Summary counterpart of the id-based wizard overload, with the same loading path.
        /// </summary>
        public static async Task<FormHelper> GetInstance(FormSummaryDelegate pDelegate,
                                                         long pFormDataId,
                                                         bool pUseDatabase = true)
        {

            APPFormService db = await APPFormService.NewService();
            APPForm _Form = await db.Get(x => x.FormDataId == pFormDataId);

            List<APPFormContent> _Questions = await FormHelper.GetQuestions(pFormDataId);

            return new FormHelper(pDelegate, _Form, _Questions, true);
        }

        /// <summary>
        /// Reads the stored content rows for one form, sorted on Sequence. It then delegates to the
        /// filtering overload with pUseDatabase true, so photo questions get their saved rows
        /// attached.
        /// </summary>
        private static async Task<List<APPFormContent>> GetQuestions(long pFormDataId)
        {
            List<APPFormContent> rvalue = new List<APPFormContent>();

            APPFormContentService db = await APPFormContentService.NewService();

            List<APPFormContent> _Contents = await db.Get<int>(x => x.FormDataId == pFormDataId, x => x.Sequence, true);

            return await GetQuestions(pFormDataId, _Contents, true);
        }

        /// <summary>
        /// Turns raw content into wizard pages while keeping the input order. A Title or Text item
        /// with JumpTo is not a page; its QuestionDescription is copied into SupplementaryTitle or
        /// SupplementaryText of the item whose QuestionId equals JumpTo. Example: [Title T (JumpTo
        /// 7), Question 7] gives [Question 7], and that page shows T's text as its heading. Titles
        /// and Texts without JumpTo, and all Question and FollowUpQuestion items, are kept. Items
        /// of any other type are dropped.
        /// </summary>
        private static async Task<List<APPFormContent>> GetQuestions(long pFormDataId, List<APPFormContent> contents, bool pUseDatabase = true)
        {
            List<APPFormContent> rvalue = new List<APPFormContent>();

            for (int i = 0; i < contents.Count; i++)
            {
                APPFormContent item = contents[i];
                if (item.QuestionTypeEnum == FormQuestionType.Title)
                {
                    if (item.JumpTo.HasValue)
                    {
                        // FindIndex returns -1 when no item has that QuestionId, and the bounds
                        // check then skips the copy. The whole input list is searched, so the
                        // target may come before or after this item. A later Title aimed at the
                        // same target overwrites an earlier one.
                        int _index = contents.FindIndex(x => x.QuestionId == item.JumpTo.Value);
                        if (_index >= 0 && _index < contents.Count) {
                            contents[_index].SupplementaryTitle = item.QuestionDescription;    
                        }

                    }
                    else
                    {
                        rvalue.Add(item);
                    }
                }
                if (item.QuestionTypeEnum == FormQuestionType.Text)
                {
                    if (item.JumpTo.HasValue)
                    {
                        // Same rule for Text items. Their description becomes the target's
                        // SupplementaryText.
                        int _index = contents.FindIndex(x => x.QuestionId == item.JumpTo.Value);
                        if (_index >= 0 && _index < contents.Count)
                        {
                            contents[_index].SupplementaryText = item.QuestionDescription;
                        }

                    }
                    else
                    {
                        rvalue.Add(item);
                    }
                }

                // Photo rows are fetched for any item whose answer type is PhotoUpload, but only
                // when reading from the store. They are matched on form and question. PostedAnswer
                // receives their Data strings sorted by Index. PhotoAnswers keeps the rows in the
                // order the service returned them; that order is sorted only on QuestionId, which
                // is the same for all of them.
                if (item.AnswerTypeEnum == FormAnswerType.PhotoUpload) {
                    if (pUseDatabase)
                    {
                        List<APPFormContentPhotos> _photos = await (await APPFormContentPhotosService.NewService()).Get<long>(
                                              x => x.FormDataId == pFormDataId && x.QuestionId == item.QuestionId,
                                              x => x.QuestionId,
                                              true);
                        // When no rows are found, PostedAnswer and PhotoAnswers keep whatever the
                        // loaded item already held.
                        if (_photos.Count > 0) {
                            item.PostedAnswer = _photos.OrderBy(x => x.Index).Select(x => x.Data).ToList();
                            item.PhotoAnswers = _photos;
                        }
                    }
                }

                if (item.QuestionTypeEnum == FormQuestionType.Question) {
                    rvalue.Add(item);
                }

                if (item.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
                {
                    rvalue.Add(item);
                }
            }

            return rvalue;
        }


        /// <summary>
        /// Wizard constructor. mCurrentPage stays 0 until StartForm and mSummaryDelegate stays
        /// null.
        /// </summary>
        public FormHelper(FormWizardDelegate pDelegate, 
                          APPForm pForm, 
                          List<APPFormContent> pQuestions,
                          bool pUseDatabase = true)
        {
            this.mForm = pForm;
            this.mWizardDelegate = pDelegate;
            this.mQuestions = pQuestions;
            this.mUseDatabase = pUseDatabase;
        }

        /// <summary>
        /// Summary constructor. mWizardDelegate stays null, so only GetFormSummary and the Can*
        /// checks fit this instance.
        /// </summary>
        public FormHelper(FormSummaryDelegate pDelegate,
                  APPForm pForm,
                  List<APPFormContent> pQuestions,
                  bool pUseDatabase = true)
        {
            this.mForm = pForm;
            this.mSummaryDelegate = pDelegate;
            this.mQuestions = pQuestions;
            this.mUseDatabase = pUseDatabase;
        }

        /// <summary>
        /// Sends every page to the summary delegate in list order: the edit-button state first,
        /// then titles, texts and question/answer pairs. A numbered question's label gets a number
        /// prefix and, with two or more options, the option list in brackets. Example: number 3,
        /// "Colour", options [Red, Blue] gives "3) Colour (Red, Blue)". Follow-ups are emitted only
        /// under the trigger rule that navigation uses. Photo questions get empty placeholders
        /// instead of answer text.
        /// </summary>
        public void GetFormSummary()
        {
            mSummaryDelegate.ToggleEditButton(CanEditForm());

            foreach (APPFormContent question in mQuestions)
            {
                // A Title page shows only its own description.
                if (question.QuestionTypeEnum == FormQuestionType.Title)
                {
                    mSummaryDelegate.AddSummaryTitle(question.QuestionDescription);
                }
                else if (question.QuestionTypeEnum == FormQuestionType.Text)
                {
                    // A Text page can carry a heading folded in by GetQuestions.
                    if (!string.IsNullOrEmpty(question.SupplementaryTitle))
                    {
                        mSummaryDelegate.AddSummaryTitle(question.SupplementaryTitle);
                    }
                    
                    mSummaryDelegate.AddSummaryText(question.QuestionDescription);
                }
                else if (question.QuestionTypeEnum == FormQuestionType.Question ||
                         question.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
                {
                    string _question = question.QuestionDescription;
                    // A null QuestionNumber counts as 0, so unnumbered questions keep the plain
                    // description and never get the option list.
                    if ((question.QuestionNumber ?? 0) > 0)
                    {
                        _question = question.QuestionNumber.ToString() + ") " + question.QuestionDescription;

                        if (question.AnswerOptions.Count > 1)
                        {
                            _question = _question + " (" + string.Join(", ", question.AnswerOptions) + ")";
                        }
                    }


                    // Answers are joined with ", ": ["A", "B"] reads "A, B" and an empty list
                    // gives an empty string.
                    string _answer = string.Join(", ", question.PostedAnswer);
                    // A follow-up's parent is the first page whose JumpTo equals its QuestionId. A
                    // follow-up with no parent is left out entirely. Follow-ups always report the
                    // joined answer text, even for photo uploads.
                    if (question.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
                    {
                        APPFormContent parentQuestion = mQuestions.Where(x => x.JumpTo == question.QuestionId).FirstOrDefault();
                        if (parentQuestion != null) {
                            // A parent that is itself a follow-up with empty JumpOnAnswer only
                            // passes the check on, so the grandparent's answer decides. Example:
                            // Q1 (JumpOnAnswer "Yes") jumps to F2 (empty JumpOnAnswer), and F2
                            // jumps to F3; F3 is shown only if Q1's answers contain "Yes". Only
                            // these two levels are followed.
                            if (parentQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion &&
                                string.IsNullOrEmpty(parentQuestion.JumpOnAnswer)) {
                                APPFormContent grandParentQuestion = mQuestions.Where(x => parentQuestion.QuestionId == x.JumpTo).FirstOrDefault();
                                if (grandParentQuestion != null && grandParentQuestion.PostedAnswer.Count > 0 && 
                                    grandParentQuestion.PostedAnswer.IndexOf(grandParentQuestion.JumpOnAnswer) != -1) {
                                    if (!string.IsNullOrEmpty(question.SupplementaryTitle))
                                    {
                                        mSummaryDelegate.AddSummaryTitle(question.SupplementaryTitle);
                                    }
                                    if (!string.IsNullOrEmpty(question.SupplementaryText))
                                    {
                                        mSummaryDelegate.AddSummaryText(question.SupplementaryText);
                                    }
                                    mSummaryDelegate.AddSummaryQuestion(_question, question.IsRequired);
                                    mSummaryDelegate.AddSummaryAnswer(_answer);
                                }
                            } else if (parentQuestion.PostedAnswer.Count > 0 && 
                                       parentQuestion.PostedAnswer.IndexOf(parentQuestion.JumpOnAnswer) != -1) {
                                if (!string.IsNullOrEmpty(question.SupplementaryTitle))
                                {
                                    mSummaryDelegate.AddSummaryTitle(question.SupplementaryTitle);
                                }
                                if (!string.IsNullOrEmpty(question.SupplementaryText))
                                {
                                    mSummaryDelegate.AddSummaryText(question.SupplementaryText);
                                }
                                mSummaryDelegate.AddSummaryQuestion(_question, question.IsRequired);
                                mSummaryDelegate.AddSummaryAnswer(_answer);
                            }
                        }

                        
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(question.SupplementaryTitle))
                        {
                            mSummaryDelegate.AddSummaryTitle(question.SupplementaryTitle);
                        }
                        if (!string.IsNullOrEmpty(question.SupplementaryText))
                        {
                            mSummaryDelegate.AddSummaryText(question.SupplementaryText);
                        }
                        mSummaryDelegate.AddSummaryQuestion(_question, question.IsRequired);

                        // A photo question gets one empty string per expected photo, and the
                        // delegate receives the QuestionId to fill in the images itself. With a
                        // null NumberOfPhotos the lifted comparison is false, so the list stays
                        // empty; the wizard instead defaults to one slot.
                        if (question.AnswerTypeEnum == FormAnswerType.PhotoUpload)
                        {
                            List<string> _defaultPics = new List<string>();

                            for (int i = 0; i < question.NumberOfPhotos; i++) {
                                _defaultPics.Add("");
                            }
                            mSummaryDelegate.AddSummaryAnswerPhotos(question.QuestionId, _defaultPics);
                        }
                        else {
                            mSummaryDelegate.AddSummaryAnswer(_answer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows page 0 without follow-up skipping, so a follow-up in first place is drawn
        /// regardless of its trigger. mQuestions must be non-empty, since GetQuestion indexes
        /// directly.
        /// </summary>
        public void StartForm()
        {
            mCurrentPage = 0;

            APPFormContent currentQuestion = GetQuestion(mCurrentPage);

            GenerateDelegateScreen(currentQuestion);
        }

        /// <summary>
        /// Rebuilds the wizard screen for one page. It clears the screen and sets the Submit,
        /// Previous and Next states from mCurrentPage, so callers must move mCurrentPage before
        /// calling. It then records pItem.QuestionId as CurrentFormQuestionId. GoNext, GoPrevious,
        /// SaveAndExit and Submit later read that id to know which page CurrentPageAnswer belongs
        /// to.
        /// </summary>
        public void GenerateDelegateScreen(APPFormContent pItem) {

            mWizardDelegate.ClearScreen();

            mWizardDelegate.ToggleSubmitButton(CanSubmit());
            mWizardDelegate.TogglePreviousButton(CanGoPrevious());
            mWizardDelegate.ToggleNextButton(CanGoNext());

            mWizardDelegate.CurrentFormQuestionId = pItem.QuestionId;

            if (pItem.QuestionTypeEnum == FormQuestionType.Title)
            {
                mWizardDelegate.AddItem_Title(pItem.QuestionDescription);
            }
            else if (pItem.QuestionTypeEnum == FormQuestionType.Text)
            {
                if (!string.IsNullOrEmpty(pItem.SupplementaryTitle))
                {
                    mWizardDelegate.AddItem_Title(pItem.SupplementaryTitle);
                }
                mWizardDelegate.AddItem_Text(pItem.QuestionDescription);
            }
            else if (pItem.QuestionTypeEnum == FormQuestionType.Question ||
                     pItem.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
            {
                // Question pages show any folded-in heading and text above the question itself.
                if (!string.IsNullOrEmpty(pItem.SupplementaryTitle))
                {
                    mWizardDelegate.AddItem_Title(pItem.SupplementaryTitle);
                }
                if (!string.IsNullOrEmpty(pItem.SupplementaryText))
                {
                    mWizardDelegate.AddItem_Text(pItem.SupplementaryText);
                }

                string _question = pItem.QuestionDescription;
                // Unlike the summary, the options are not added to the label; they go to the
                // delegate as a separate argument.
                if ((pItem.QuestionNumber ?? 0) > 0)
                {
                    _question = pItem.QuestionNumber.ToString() + ") " + pItem.QuestionDescription;
                }


                // An answer type that matches none of these branches gets no input control, only
                // the headings above it.
                if (pItem.AnswerTypeEnum == FormAnswerType.Text)
                {
                    mWizardDelegate.AddQuestionItem_Text(_question, pItem.IsRequired, pItem.PostedAnswer);
                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.MultiSelect)
                {
                    mWizardDelegate.AddQuestionItem_MultiSelect(_question, pItem.AnswerOptions, pItem.IsRequired, pItem.PostedAnswer);

                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.MultiSelectWithOther)
                {
                    mWizardDelegate.AddQuestionItem_MultiSelectOther(_question, pItem.AnswerOptions, pItem.IsRequired, pItem.PostedAnswer);

                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.SingleSelect)
                {
                    mWizardDelegate.AddQuestionItem_SingleSelect(_question, pItem.AnswerOptions, pItem.IsRequired, pItem.PostedAnswer);
                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.SingleSelectWithOther)
                {
                    mWizardDelegate.AddQuestionItem_SingleSelectOther(_question, pItem.AnswerOptions, pItem.IsRequired, pItem.PostedAnswer);
                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.Date)
                {
                    mWizardDelegate.AddQuestionItem_DatePicker(_question, pItem.IsRequired, pItem.PostedAnswer);
                }
                else if (pItem.AnswerTypeEnum == FormAnswerType.PhotoUpload)
                {
                    // A missing photo count defaults to one uploader slot.
                    long _numPhotos = pItem.NumberOfPhotos ?? 1;
                    mWizardDelegate.AddQuestionItem_PhotoUploader(_question, pItem.IsRequired, _numPhotos);
                }

            }
        }

        /// <summary>
        /// The form is editable only when it is writable and not expired, and a Complete form is
        /// editable only if CanEditAfterSubmit is set. A writable form with any other status is
        /// editable.
        /// </summary>
        public bool CanEditForm() {
            bool rvalue = true;

            if (!mForm.CanWrite)
            {
                rvalue = false;
            }
            else if (mForm.StatusEnum == FormStatus.Expired)
            {
                rvalue = false;
            }
            else if (mForm.StatusEnum == FormStatus.Complete && !mForm.CanEditAfterSubmit)
            {
                rvalue = false;
            }

            return rvalue;

        }
        /// <summary>
        /// False only on page 0.
        /// </summary>
        public bool CanGoPrevious()
        {
            bool rvalue = true;

            if (mCurrentPage == mFirstSequenceNumber)
            {
                rvalue = false;
            }

            return rvalue;
        }

        /// <summary>
        /// False only when the current index equals mLastSequenceNumber. Example: with four pages,
        /// page 3 disables Next.
        /// </summary>
        public bool CanGoNext()
        {
            bool rvalue = true;

            if (mCurrentPage == mLastSequenceNumber)
            {
                rvalue = false;
            }

            return rvalue;
        }

        /// <summary>
        /// True only when every required Question has at least one answer, every triggered required
        /// follow-up is answered, and the form is writable. Required Title or Text items are not
        /// checked.
        /// </summary>
        public bool CanSubmit()
        {
            bool rvalue = false;

            // Required plain questions count whether or not navigation shows them; an empty
            // PostedAnswer on any of them blocks submit.
            bool _AllRequiredQuestionsHaveAnswers = mQuestions.Where(x => x.QuestionTypeEnum == FormQuestionType.Question && x.IsRequired)
                                              .All(x => x.PostedAnswer.Count > 0);

            // A required follow-up counts only when the trigger answer that navigation shows it by
            // was given: its parent's, or, when the parent is a follow-up with no JumpOnAnswer,
            // its grandparent's.
            List<APPFormContent> _FollowUpQuestions = mQuestions.Where(x => x.QuestionTypeEnum == FormQuestionType.FollowUpQuestion && x.IsRequired)
                                                                .ToList();

            // Starts true, so a form with no required follow-ups, or none triggered, passes this
            // part.
            bool _FollowUpQuestionRequirementsMet = true;

            // An exception in the loop is swallowed and leaves the flag at its value so far. The
            // loop stops at the first triggered follow-up that has no answer.
            try {
                if (_FollowUpQuestions.Count > 0)
                {
                    foreach (APPFormContent question in _FollowUpQuestions)
                    {

                        APPFormContent parentQuestion = mQuestions.Where(x => x.JumpTo == question.QuestionId).FirstOrDefault();
                        if (parentQuestion != null && parentQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion && string.IsNullOrEmpty(parentQuestion.JumpOnAnswer))
                        {
                            // If the pass-through parent has no parent of its own, parentQuestion
                            // becomes null, and the follow-up counts as not triggered.
                            parentQuestion = mQuestions.Where(x => x.JumpTo == parentQuestion.QuestionId).FirstOrDefault();
                        }
                        if (parentQuestion != null && parentQuestion.PostedAnswer.Count > 0 && parentQuestion.PostedAnswer.IndexOf(parentQuestion.JumpOnAnswer) != -1)
                        {

                            if (question.PostedAnswer.Count == 0)
                            {
                                _FollowUpQuestionRequirementsMet = false;
                                break;
                            }
                        }
                    }

                }
            } catch (Exception) {
            }

            if (_AllRequiredQuestionsHaveAnswers  && _FollowUpQuestionRequirementsMet && mForm.CanWrite)
            {
                rvalue = true;
            }

            return rvalue;
        }

        /// <summary>
        /// On a writable form, saves the answer on screen. It then steps forward one index at a
        /// time until it reaches a page to draw. A page that is not a follow-up always ends the
        /// loop, while a follow-up ends it only when its trigger answer is present, using the
        /// parent and pass-through grandparent rule. Example: with pages [Q1 (JumpOnAnswer "Yes",
        /// JumpTo F), F, Q3] and Q1 answered "No", page 0 moves straight to page 2.
        /// </summary>
        public async Task GoNext() {
            if (mForm.CanWrite)
            {
                // CurrentFormQuestionId still holds the page being left here. Drawing the next
                // page overwrites it, so the save must come first.
                await SaveLocalAnswer(this.mWizardDelegate.CurrentFormQuestionId,
                                       mWizardDelegate.CurrentPageAnswer);
            }

            while (true)
            {
                if (mCurrentPage != mLastSequenceNumber)
                {
                    mCurrentPage += 1;

                    APPFormContent _nextQuestion = GetQuestion(mCurrentPage);
                    if (_nextQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
                    {
                        bool _nextShouldBeDisplayed = false;
                        // The parent is the first page whose JumpTo points at this follow-up. A
                        // follow-up with no parent is always skipped.
                        APPFormContent firstAncestorQuestion = mQuestions.Where(x => x.JumpTo == _nextQuestion.QuestionId).FirstOrDefault();
                        
                        if (firstAncestorQuestion != null)
                        {
                            if (firstAncestorQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion 
                                && string.IsNullOrEmpty(firstAncestorQuestion.JumpOnAnswer))
                            {

                                APPFormContent secondAncestorQuestion = mQuestions.Where(x => firstAncestorQuestion.QuestionId == x.JumpTo).FirstOrDefault();
                                if (secondAncestorQuestion != null && secondAncestorQuestion.PostedAnswer.Count > 0 &&
                secondAncestorQuestion.PostedAnswer.IndexOf(secondAncestorQuestion.JumpOnAnswer) != -1)
                                {

                                _nextShouldBeDisplayed = true;

                                // The screen is drawn inside the branch, after mCurrentPage has
                                // moved, so the button states match the new page.
                                GenerateDelegateScreen(_nextQuestion);
                                }
                            }
                            else if (firstAncestorQuestion.PostedAnswer.Count > 0 && firstAncestorQuestion.PostedAnswer.IndexOf(firstAncestorQuestion.JumpOnAnswer) != -1)
                            {

                                _nextShouldBeDisplayed = true;

                                GenerateDelegateScreen(_nextQuestion);
                            }
                        }


                        if (_nextShouldBeDisplayed) {
                            break;
                        }
                    }
                    else {
                        GenerateDelegateScreen(_nextQuestion);
                        break;
                    }
                } else {
                    break;
                }
            }
        }

        /// <summary>
        /// Runs while the user edits a page. It stores the answer in memory only, syncs the photo
        /// rows, and refreshes the Submit button so it follows required answers live. Nothing is
        /// written to the store here; SaveLocalAnswer does that on navigation, save and submit. An
        /// unknown question id is ignored.
        /// </summary>
        public void AnswerChanged(long pQuestionId, List<string> pAnswer) {
            int index = mQuestions.FindIndex(x => x.QuestionId == pQuestionId);
            if (index >= 0 && index < mQuestions.Count) {
                mQuestions[index].PostedAnswer = pAnswer;

                if (mQuestions[index].AnswerTypeEnum == SharedCore.Enums.FormAnswerType.PhotoUpload) {
                    
                    if (mQuestions[index].PhotoAnswers == null) {
                        mQuestions[index].PhotoAnswers = new List<APPFormContentPhotos>();
                    }

                    // Answer slot i pairs with PhotoAnswers[i]. A differing string marks that row
                    // changed and replaces its Data, and extra answers append new rows with
                    // AnswerId 0 and HasChanged set. Rows beyond pAnswer.Count stay in place.
                    // Example: rows [a, b] and answer [a, c, d] leave a untouched, change b to c,
                    // and append d.
                    for (int i = 0; i < pAnswer.Count; i++) {
                        if (mQuestions[index].PhotoAnswers.Count > i)
                        {
                            if (mQuestions[index].PhotoAnswers[i].Data != pAnswer[i]) {
                                mQuestions[index].PhotoAnswers[i].HasChanged = true;
                                mQuestions[index].PhotoAnswers[i].Data = pAnswer[i];
                            }
                        }
                        else {
                            APPFormContentPhotos newPhoto = new APPFormContentPhotos();
                            newPhoto.AnswerId = 0;
                            newPhoto.Data = pAnswer[i];
                            newPhoto.FormDataId = mQuestions[index].FormDataId;
                            newPhoto.HasChanged = true;
                            newPhoto.QuestionId = mQuestions[index].QuestionId;

                            mQuestions[index].PhotoAnswers.Add(newPhoto);
                        }
                    }
                }

                mWizardDelegate.ToggleSubmitButton(CanSubmit());
            }
        }

        /// <summary>
        /// Mirror of GoNext moving toward page 0, with the same save step and follow-up skipping.
        /// The loop stops at page 0.
        /// </summary>
        public async Task GoPrevious()
        {
            if (mForm.CanWrite)
            {
                await SaveLocalAnswer(this.mWizardDelegate.CurrentFormQuestionId,
                                      mWizardDelegate.CurrentPageAnswer);
            }

            while (true)
            {
                if (mCurrentPage != 0)
                {
                    mCurrentPage -= 1;

                    APPFormContent _prevQuestion = GetQuestion(mCurrentPage);
                    if (_prevQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion)
                    {
                        bool _previousShouldBeDisplayed = false;
                        // The parent lookup and its answer checks are the same as in GoNext.
                        APPFormContent firstAncestorQuestion = mQuestions.Where(x => _prevQuestion.QuestionId == x.JumpTo).FirstOrDefault();
                        if (firstAncestorQuestion != null) {
                            if (firstAncestorQuestion.QuestionTypeEnum == FormQuestionType.FollowUpQuestion &&
                                string.IsNullOrEmpty(firstAncestorQuestion.JumpOnAnswer))
                            {

                                APPFormContent secondAncestorQuestion = mQuestions.Where(x => firstAncestorQuestion.QuestionId == x.JumpTo).FirstOrDefault();
                                if (secondAncestorQuestion != null && secondAncestorQuestion.PostedAnswer.Count > 0 &&
                secondAncestorQuestion.PostedAnswer.IndexOf(secondAncestorQuestion.JumpOnAnswer) != -1)
                                {

                                    _previousShouldBeDisplayed = true;

                                GenerateDelegateScreen(_prevQuestion);
                                }
                            }
                            else if (firstAncestorQuestion.PostedAnswer.Count > 0 && firstAncestorQuestion.PostedAnswer.IndexOf(firstAncestorQuestion.JumpOnAnswer) != -1)
                            {

                                _previousShouldBeDisplayed = true;

                                GenerateDelegateScreen(_prevQuestion);
                            }
                        }

                        if (_previousShouldBeDisplayed)
                        {
                            break;
                        }
                    }
                    else
                    {
                        GenerateDelegateScreen(_prevQuestion);
                        break;
                    }
                }
                else
                {
                    break;
                }
            }
        }

        /// <summary>
        /// On a writable form, saves the page on screen, posts the answers and uploads the photos.
        /// The wizard exits only from the success callback, after both steps succeed. On an error
        /// the wizard stays open and pErrorCallBack gets the message. A read-only form exits at
        /// once without saving.
        /// </summary>
        public async Task SaveAndExit(LocalAuth pAuth, long pCustId, Action<string> pErrorCallBack) {
            if (mForm.CanWrite)
            {
                await SaveLocalAnswer(this.mWizardDelegate.CurrentFormQuestionId,
                                       mWizardDelegate.CurrentPageAnswer);

                await UploadAnswers(pAuth, pCustId,
                () => {
                    mWizardDelegate.ExitWizard();
                }, pErrorCallBack);
            }
            else {
                mWizardDelegate.ExitWizard();
            }
        }

        /// <summary>
        /// Posts the answers first, then uploads the photos, then calls pSuccessCallback. Posting
        /// first matters because PostAnswers copies the server's AnswerId values onto the
        /// questions, and the photo rows take those ids. The photo step is a lambda that only
        /// PostAnswers' success callback starts. Its task is kept in _uploadTask and awaited after
        /// PostAnswers returns, so its exceptions reach the catch below. If posting fails,
        /// _uploadTask stays null and only pErrorCallBack runs.
        /// </summary>
        private async Task UploadAnswers(LocalAuth pAuth, 
                             long pCustId, 
                             Action pSuccessCallback,
                             Action<string> pErrorCallBack) {

            Func<Task> _uploadPhotos = async () => {

                    // Without any photo question, the progress fields and the delegate are not
                    // touched and success is reported directly.
                    if (mQuestions.Where(x => x.AnswerTypeEnum == FormAnswerType.PhotoUpload).ToList().Count > 0) {
                        WebHandler _handler = new WebHandler();

                        // Resets the shared progress state for this batch before any bytes are
                        // counted.
                        mTotalBytesToStream = 0;
                        mCurrentUploadProgress = 0;
                        mCompletedUploadProgress = 0;

                        List<PhotoUploadQueue> _photosToUpload = new List<PhotoUploadQueue>();

                        // Only rows marked changed that hold data are queued. The index counts
                        // every row, skipped ones included, so PhotoIndex stays the row's position
                        // in PhotoAnswers. Example: rows [unchanged, changed, changed] queue
                        // positions 1 and 2.
                        foreach (APPFormContent question in mQuestions.Where(x => x.AnswerTypeEnum == FormAnswerType.PhotoUpload).ToList()) {
                            if (question.PhotoAnswers != null) {
                                int index = 0;
                                foreach (APPFormContentPhotos item in question.PhotoAnswers) {
                                    if (item.HasChanged && !string.IsNullOrEmpty(item.Data)) {
                                        // Data holds base64 text. Invalid text throws
                                        // FormatException, which faults this task, so the catch in
                                        // UploadAnswers hides the progress bar and reports the
                                        // message.
                                        byte[] _data = Convert.FromBase64String(item.Data);
                                        if (_data != null)
                                        {
                                            // The row takes the question's AnswerId, which
                                            // PostAnswers has just refreshed, so each image is
                                            // sent against the saved answer.
                                            item.AnswerId = question.AnswerId;
                                            item.DataBytes = _data;

                                            _photosToUpload.Add(new PhotoUploadQueue { Photo = item, PhotoIndex = index });

                                            mTotalBytesToStream += _data.Length;
                                        }
                                    }
                                    index += 1;
                                }
                            }
                        }



                        mWizardDelegate.BeginUploadProgress();

                        int uploadSuccessCount = 0;
                        int actualUploadAttempt = 0;



                        // Photos are sent one at a time. Each awaited call reports bytes through
                        // UploadProgress, because this helper is passed as the callback object.
                        foreach (PhotoUploadQueue photo in _photosToUpload)
                        {
                            actualUploadAttempt += 1;
                            if (!string.IsNullOrEmpty(photo.Photo.Data))
                            {
                                if (photo.Photo.DataBytes == null) {
                                    photo.Photo.DataBytes = Convert.FromBase64String(photo.Photo.Data);
                                }

                                if (photo.Photo.DataBytes != null)
                                {

                                    // The file name is a fixed prefix, the question id and the
                                    // current tick count, so question 42 ends in
                                    // "_42_<ticks>.jpeg". Every file is labelled image/jpeg.
                                    string fileName = "Lannenix_Form_" + photo.Photo.QuestionId.ToString() + "_" + string.Format("{0}.jpeg", DateTime.Now.Ticks);
                                    string fileMime = "image/jpeg";


                                    var ret = await _handler.UploadFormImage(pAuth,
                                                                     this,
                                                                     fileName,
                                                                     fileMime,
                                                                     photo.Photo.DataBytes,
                                                                     photo.Photo.AnswerId,
                                                                     photo.Photo.PhotoId);
                                    // Successful uploads are counted. After the loop, any
                                    // failed photo is reported as an error instead of success.
                                    if (ret != null && ret.Success)
                                    {
                                        uploadSuccessCount += 1;

                                        //update imageID
                                        if (ret.Images != null && ret.Images.Count > 0)
                                        {
                                            // The owning question is the first one with this
                                            // AnswerId. The returned ImageId is written both onto
                                            // the queued row and onto the row at PhotoIndex, and
                                            // the index check guards against a list that has
                                            // shrunk since queuing.
                                            int questionIndex = mQuestions.FindIndex(x => x.AnswerId == photo.Photo.AnswerId);
                                            if (questionIndex >= 0 && questionIndex < mQuestions.Count && mQuestions[questionIndex].PhotoAnswers.Count > photo.PhotoIndex)
                                            {
                                                photo.Photo.PhotoId = ret.Images[0].ImageId;

                                                mQuestions[questionIndex].PhotoAnswers[photo.PhotoIndex].PhotoId = ret.Images[0].ImageId;

                                                // When the store is in use, the first returned image
                                                // record gets the form ids and the base64 data. It
                                                // is then saved against this question and index, so
                                                // the local row keeps the server's id.
                                                if (mUseDatabase && mQuestions[questionIndex].AnswerTypeEnum == FormAnswerType.PhotoUpload)
                                                {

                                                    APPFormContentPhotosService db = await APPFormContentPhotosService.NewService();
                                                    BIFormAnswerImage tempVar = ret.Images[0];
                                                    tempVar.FormId = mForm.FormId;
                                                    tempVar.FormDataId = mForm.FormDataId;
                                                    tempVar.Photo = photo.Photo.Data;
                                                    await db.UpdatePhotoFromServer(tempVar, mQuestions[questionIndex].QuestionId, photo.PhotoIndex);
                                                }
                                            }

                                        }
                                    }
                                }
                            }
                        }


                        mWizardDelegate.HideUploadProgress();

                        // On any failure this step reports the connection-error label and skips
                        // pSuccessCallback, so SaveAndExit does not exit and Submit does not
                        // finish. Ids already set on uploaded photos are kept.
                        if (uploadSuccessCount < _photosToUpload.Count)
                        {
                            pErrorCallBack(Labels.common_connectionError);
                            return;
                        }

                    }

                    pSuccessCallback();

                };
            Task _uploadTask = null;
            await PostAnswers(pAuth, pCustId, () => { _uploadTask = _uploadPhotos(); }, pErrorCallBack);
            if (_uploadTask != null)
            {
                try
                {
                    await _uploadTask;
                }
                catch (Exception ex)
                {
                    // The progress bar is hidden here as well, because an exception thrown
                    // mid-batch skips the HideUploadProgress call above.
                    mWizardDelegate.HideUploadProgress();
                    pErrorCallBack(ex.Message);
                }
            }
        }

        /// <summary>
        /// Sends every answer as a save that does not finish the form (CreatePostRequest sets
        /// Submit to false). On success it rebuilds mForm from the first FormData entry of the
        /// reply and copies each returned AnswerId onto the question with the same QuestionId; it
        /// then refreshes the store if it is in use. Errors while handling the reply are swallowed,
        /// so pSuccessCallback still runs. A reply with Success false passes its Message to
        /// pErrorCallBack, and a null reply passes the connection-error label.
        /// </summary>
        private async Task PostAnswers(LocalAuth pAuth, 
                               long pCustId , 
                               Action pSuccessCallback,
                               Action<string> pErrorCallBack) {


            WebHandler _handler = new WebHandler();

            BIFormReturn ret = await _handler.PostFormAnswers(pAuth, this.CreatePostRequest(pCustId));

            if (ret != null)
            {
                if (ret.Success)
                {
                    try
                    {
                        if (ret.Form != null && ret.Form.FormData != null)
                        {
                            if (ret.Form.FormData.Count > 0)
                            {
                                this.mForm = new APPForm(ret.Form, ret.Form.FormData[0]);

                                // Questions that are missing from the reply keep their old
                                // AnswerId.
                                foreach (BIFormContent formDataContent in ret.Form.FormData[0].Content)
                                {
                                    int _index = mQuestions.FindIndex(x => x.QuestionId == formDataContent.QuestionId);
                                    if (_index >= 0 && _index < mQuestions.Count)
                                    {
                                        mQuestions[_index].AnswerId = formDataContent.AnswerId;
                                    }
                                }
                            }

                            if (mUseDatabase)
                            {

                                APPFormService db = await APPFormService.NewService();
                                await db.UpdateUserForms(ret.Form, pCustId, true);
                            }
                        }
                    }
                    catch (Exception)
                    {

                    }

                    pSuccessCallback();

                }
                else
                {
                    pErrorCallBack(ret.Message);
                }
            }
            else
            {
                pErrorCallBack(Labels.common_connectionError);
            }
        }


        /// <summary>
        /// Saves the page on screen without checking CanWrite, unlike GoNext and SaveAndExit. It
        /// then posts the answers and uploads the photos, and only after both succeed does it call
        /// SubmitForm for this FormDataId. It uses the same continuation pattern as UploadAnswers:
        /// _finishForm is started by the success callback and awaited afterwards, so its exceptions
        /// reach pErrorCallBack.
        /// </summary>
        public async Task Submit(LocalAuth pAuth,
                         long pCustId,
                         Action pSuccessCallback,
                         Action<string> pErrorCallBack)
        {
            await SaveLocalAnswer(this.mWizardDelegate.CurrentFormQuestionId,
                                   mWizardDelegate.CurrentPageAnswer);
            Func<Task> _finishForm = async () => {

                WebHandler _handler = new WebHandler();

                // The reply is applied as in PostAnswers, but here exceptions are not swallowed;
                // they reach the catch below. pSuccessCallback therefore runs only when the reply
                // was fully applied.
                BIFormReturn ret = await _handler.SubmitForm(pAuth, mForm.FormDataId);
                if (ret != null)
                {
                    if (ret.Success)
                    {
                        if (ret.Form != null && ret.Form.FormData != null)
                        {
                            if (ret.Form.FormData.Count > 0)
                            {
                                mForm = new APPForm(ret.Form, ret.Form.FormData[0]);

                                foreach (BIFormContent formDataContent in ret.Form.FormData[0].Content)
                                {
                                    int _index = mQuestions.FindIndex(x => x.QuestionId == formDataContent.QuestionId);
                                    if (_index >= 0 && _index < mQuestions.Count)
                                    {
                                        mQuestions[_index].AnswerId = formDataContent.AnswerId;
                                    }
                                }
                            }

                            if (mUseDatabase)
                            {

                                APPFormService db = await APPFormService.NewService();
                                await db.UpdateUserForms(ret.Form, pCustId, false);
                            }
                        }

                        pSuccessCallback();

                    }
                    else
                    {
                        pErrorCallBack(ret.Message);
                    }
                }
                else
                {
                    pErrorCallBack(Labels.common_connectionError);
                }



            };
            Task _finishTask = null;
            await UploadAnswers(pAuth, pCustId, () => { _finishTask = _finishForm(); }, pErrorCallBack);
            if (_finishTask != null)
            {
                try
                {
                    await _finishTask;
                }
                catch (Exception ex)
                {
                    pErrorCallBack(ex.Message);
                }
            }
        }


        /// <summary>
        /// Makes the same in-memory update as AnswerChanged without touching the Submit button,
        /// plus a store write when mUseDatabase is set. A photo question rewrites its photo rows
        /// from pAnswer through UpdatePhotosForQuestion, and any other question replaces its whole
        /// content row. An id that is not in mQuestions changes and writes nothing.
        /// </summary>
        private async Task SaveLocalAnswer(long pQuestionId, List<string> pAnswer) {
            int index = mQuestions.FindIndex(x => x.QuestionId == pQuestionId);
            if (index >= 0 && index < mQuestions.Count)
            {
                mQuestions[index].PostedAnswer = pAnswer;

                if (mQuestions[index].AnswerTypeEnum == SharedCore.Enums.FormAnswerType.PhotoUpload)
                {

                    if (mQuestions[index].PhotoAnswers == null)
                    {
                        mQuestions[index].PhotoAnswers = new List<APPFormContentPhotos>();
                    }

                    // Slot matching is the same as in AnswerChanged, so the flags set there and
                    // here agree on which photos need uploading.
                    for (int i = 0; i < pAnswer.Count; i++)
                    {
                        if (mQuestions[index].PhotoAnswers.Count > i)
                        {
                            if (mQuestions[index].PhotoAnswers[i].Data != pAnswer[i])
                            {
                                mQuestions[index].PhotoAnswers[i].HasChanged = true;
                                mQuestions[index].PhotoAnswers[i].Data = pAnswer[i];
                            }
                        }
                        else
                        {
                            APPFormContentPhotos newPhoto = new APPFormContentPhotos();
                            newPhoto.AnswerId = 0;
                            newPhoto.Data = pAnswer[i];
                            newPhoto.FormDataId = mQuestions[index].FormDataId;
                            newPhoto.HasChanged = true;
                            newPhoto.QuestionId = mQuestions[index].QuestionId;

                            mQuestions[index].PhotoAnswers.Add(newPhoto);
                        }
                    }
                }

                if (mUseDatabase) {
                    if (mQuestions[index].AnswerTypeEnum == SharedCore.Enums.FormAnswerType.PhotoUpload)
                    {
                        var db = await APPFormContentPhotosService.NewService();
                        await db.UpdatePhotosForQuestion(mForm.FormDataId,
                                                         pQuestionId,
                                                         mQuestions[index].AnswerId,
                                                         pAnswer);
                    }
                    else {
                        var db = await APPFormContentService.NewService();
                        await db.InsertOrReplace(mQuestions[index]);    
                    }
                }
            }
        }
        /// <summary>
        /// Direct list indexing. An index outside 0 to Count-1 throws ArgumentOutOfRangeException,
        /// so callers keep mCurrentPage in range.
        /// </summary>
        private APPFormContent GetQuestion(int pIndex) {
            return mQuestions[pIndex];
        }

        /// <summary>
        /// Builds the save request from the in-memory state: one BIFormData holding every page in
        /// mQuestions, Title and Text pages included, each with its QuestionId and AnswerId.
        /// PostedAnswer is left unset for photo questions, since their images travel through
        /// UploadFormImage. Submit is false here; finishing the form is the separate SubmitForm
        /// call.
        /// </summary>
        public TelleLio.Models.RequestModels.Impl.SubmitCustomerFormRequest CreatePostRequest(long pForCustomerId) {
            TelleLio.Models.RequestModels.Impl.SubmitCustomerFormRequest request = new TelleLio.Models.RequestModels.Impl.SubmitCustomerFormRequest();

            request.FormDataId = mForm.FormDataId;
            request.CustomerId = pForCustomerId;
            request.Submit = false;

            request.Form = new TelleLio.Models.Models.BIForm {
                FormId = mForm.FormId,
                FormData = new List<BIFormData>()
            };


            BIFormData _formData = new BIFormData();
            _formData.Id = mForm.FormDataId;
            _formData.Content = new List<BIFormContent>();

            List<APPFormContent> questions = mQuestions.ToList();
            foreach (APPFormContent item in questions) {
                BIFormContent _content = new BIFormContent();
                _content.QuestionId = item.QuestionId;
                _content.AnswerId = item.AnswerId;
                if (item.AnswerTypeEnum != FormAnswerType.PhotoUpload)
                {
                    _content.PostedAnswer = item.PostedAnswer;
                }

                _formData.Content.Add(_content);
            }


            request.Form.FormData.Add(_formData);

            return request;

        }

        /// <summary>
        /// Turns per-file byte counts into progress over the whole batch. Example: a batch of 1000
        /// bytes with file A of 400 and file B of 600. A at 400 bytes gives 0.4. B's first report
        /// of 100 bytes gives 0.1, which is below 0.4, so 0.4 becomes the completed base and 0.4 is
        /// shown again. B at 200 bytes then gives 0.2 + 0.4 = 0.6, and B at 600 bytes gives 1.0.
        /// </summary>
        void WebServiceUploadCallbacks.UploadProgress(long bytesUploaded, long totalBytes)
        {
            double currentProgress = bytesUploaded / (mTotalBytesToStream * 1.0);

            currentProgress += mCompletedUploadProgress;

            // The shown value never decreases; a lower reading is taken as the start of a new
            // file.
            if (currentProgress > mCurrentUploadProgress)
            {
                mCurrentUploadProgress += currentProgress - mCurrentUploadProgress;
            }
            else
            {
                mCompletedUploadProgress = mCurrentUploadProgress;
            }


            mWizardDelegate.ShowCurrentUploadProgress(mCurrentUploadProgress);
        }

        /// <summary>
        /// Replaces a question's photo rows with one row per server image, numbered 0, 1 and so on
        /// in list order. PostedAnswer is left unchanged, and an unknown id does nothing.
        /// </summary>
        public void SetPhotoAnswersFromServer(long pQuestionId, List<BIFormAnswerImage> pImages) {
            int _index = mQuestions.FindIndex(x => x.QuestionId == pQuestionId);
            if (_index >= 0 && _index < mQuestions.Count) {
                mQuestions[_index].PhotoAnswers = new List<APPFormContentPhotos>();
                int index = 0;
                foreach (BIFormAnswerImage item in pImages) {
                    APPFormContentPhotos newPhoto = new APPFormContentPhotos(item, pQuestionId, index);

                    mQuestions[_index].PhotoAnswers.Add(newPhoto);

                    index += 1;
                }
            }
        }

        /// <summary>
        /// Queue entry pairing a photo row with its position in its question's PhotoAnswers, used
        /// to write the returned ImageId back to the right row.
        /// </summary>
        private struct PhotoUploadQueue
        {
            public APPFormContentPhotos Photo;
            public int PhotoIndex;
        }
    }
}
