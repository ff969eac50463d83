/*
 * Stores one question of a filled-in form as a SQLite row whose key joins the form data id and the
 * question id. List values such as answer options and posted answers live in JSON string columns.
 * The Ignore-marked list properties serialize on set and deserialize on get. The raw question and
 * answer type strings are kept in the table and mapped to enums on read, while the supplementary
 * texts and photo answers exist only in memory.
 */
using System;
using System.Collections.Generic;
using TelleLio.Models.Models;
using SQLite;
using SharedCore.Enums;
using Newtonsoft.Json;
using BookItCore.AppLocalization;

namespace SharedCore.Domain
{
    public class APPFormContent
    {
        public APPFormContent()
        {

        }

        /// <summary>
        /// FormDataId and QuestionId must be assigned before GenerateId is called, because the key
        /// is built from them; AnswerOptions and PostedAnswer go through their setters, which fill
        /// the serialized columns.
        /// </summary>
        public APPFormContent(BIFormData pFormData, BIFormContent pItem)
        {
            FormDataId = pFormData.Id;
            QuestionId = pItem.QuestionId;
            ContentId = GenerateId();
            AnswerId = pItem.AnswerId;
            UserId = pFormData.UserId;
            Sequence = pItem.Sequence;
            AnswerType = pItem.AnswerType;
            QuestionType = pItem.QuestionType;
            QuestionNumber = pItem.QuestionNumber;
            QuestionDescription = pItem.QuestionDescription;
            IsRequired = pItem.IsRequired;
            JumpOnAnswer = pItem.JumpOnAnswer;
            JumpTo = pItem.JumpTo;
            AnswerOptions = pItem.AnswerValues;
            PostedAnswer = pItem.PostedAnswer;
            NumberOfPhotos = pItem.NumberOfPhotos;
        }
        #region DB Fields
        [PrimaryKey]
        public string ContentId { get; set; }
        public long QuestionId { get; set; }
        public long FormDataId { get; set; }
        public long AnswerId { get; set; }
        public long UserId { get; set; }
        public int Sequence { get; set; }
        public string QuestionType { get; set; }
        public string AnswerType { get; set; }
        public int? QuestionNumber { get; set; }
        public string QuestionDescription { get; set; }
        public bool IsRequired { get; set; }
        public long? NumberOfPhotos { get; set; }
        public string AnswerOptionsSerialized { get; set; }
        public string PostedAnswerSerialized { get; set; }
        public string JumpOnAnswer { get; set; }
        public long? JumpTo { get; set; }
        #endregion

        #region Local Fields
        [Ignore]
        public string SupplementaryTitle { get; set; }
        [Ignore]
        public string SupplementaryText { get; set; }
        [Ignore]
        public List<string> AnswerOptions
        {
            // Returns a new list on each call, so changes to the returned list are kept only if
            // the list is assigned back. Empty or malformed JSON, or a stored "null", yields an
            // empty list, because the exception is caught and a null result is replaced.
            get
            {
                List<string> list = new List<string>();
                try
                {
                    if (!string.IsNullOrEmpty(AnswerOptionsSerialized))
                    {
                        list = JsonConvert.DeserializeObject<List<string>>(AnswerOptionsSerialized) ?? new List<string>();
                    }
                }
                catch (Exception)
                {
                }
                return list;
            }
            set
            {
                // A null value is stored as the JSON text "null", which the getter reads back as
                // an empty list.
                AnswerOptionsSerialized = JsonConvert.SerializeObject(value);
            }
        }
        [Ignore]
        public List<string> PostedAnswer
        {
            // Behaves like AnswerOptions: a fresh list on each call, empty on missing or malformed
            // JSON, and changes must be assigned back to be saved.
            get
            {
                List<string> list = new List<string>();
                try
                {
                    if (!string.IsNullOrEmpty(PostedAnswerSerialized))
                    {
                        list = JsonConvert.DeserializeObject<List<string>>(PostedAnswerSerialized) ?? new List<string>();
                    }
                }
                catch (Exception)
                {
                }
                return list;
            }
            set
            {
                PostedAnswerSerialized = JsonConvert.SerializeObject(value);
            }
        }
        [Ignore]
        public FormQuestionType QuestionTypeEnum
        {
            get
            {
                // The server value "Answer" maps to FollowUpQuestion; anything unrecognized,
                // including null, is treated as plain Text.
                switch (QuestionType)
                {
                    case "Title":
                        return FormQuestionType.Title;
                    case "Text":
                        return FormQuestionType.Text;
                    case "Question":
                        return FormQuestionType.Question;
                    case "Answer":
                        return FormQuestionType.FollowUpQuestion;
                    default:
                        return FormQuestionType.Text;
                }
            }
        }
        [Ignore]
        public FormAnswerType AnswerTypeEnum
        {
            get
            {
                // Both "Photo" and "Photos" map to PhotoUpload, and any other value, including
                // null, maps to None.
                switch (AnswerType)
                {
                    case "Text":
                        return FormAnswerType.Text;
                    case "MultiSelect":
                        return FormAnswerType.MultiSelect;
                    case "SingleSelect":
                        return FormAnswerType.SingleSelect;
                    case "MultiSelectOther":
                        return FormAnswerType.MultiSelectWithOther;
                    case "SingleSelectOther":
                        return FormAnswerType.SingleSelectWithOther;
                    case "DatePicker":
                        return FormAnswerType.Date;
                    case "Photo":
                        return FormAnswerType.PhotoUpload;
                    case "Photos":
                        return FormAnswerType.PhotoUpload;
                    default:
                        return FormAnswerType.None;
                }
            }
        }
        [Ignore]
        public List<APPFormContentPhotos> PhotoAnswers { get; set;}
        #endregion

        /// <summary>
        /// Joins the ids with a dash, e.g. FormDataId 12 and QuestionId 7 give "12-7", so one row
        /// exists per question per form instance.
        /// </summary>
        public string GenerateId()
        {
            return FormDataId.ToString() + "-" + QuestionId.ToString();
        }

        /// <summary>
        /// ContentId must be set before hashing, and the default constructor does not set it.
        /// </summary>
        public override int GetHashCode()
        {
            return ContentId.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            APPFormContent pFAPPFormContent = obj as APPFormContent;
            return pFAPPFormContent != null && Equals(ContentId, pFAPPFormContent.ContentId);
        }
    }
}
