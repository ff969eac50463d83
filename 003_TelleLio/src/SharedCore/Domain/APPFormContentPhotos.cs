/*
 * Stores one photo answer for a form question as a SQLite row keyed by form data id, question id
 * and position. Both constructors assign those parts before building LocalId. DataBytes and
 * HasChanged are kept only in memory.
 */
using System;
using TelleLio.Models.Models;
using SQLite;

namespace SharedCore.Domain
{
    public class APPFormContentPhotos
    {
        public APPFormContentPhotos()
        {

        }

        public APPFormContentPhotos(long pIndex, long pPhotoServerId, long pFormDataId, long pQuestionId, long pAnswerId, string pData)
        {
            Index = pIndex;
            FormDataId = pFormDataId;
            QuestionId = pQuestionId;
            Data = pData;
            PhotoId = pPhotoServerId;
            AnswerId = pAnswerId;
            LocalId = GenerateId();
        }

        /// <summary>
        /// The position is supplied by the caller rather than read from pItem, and the server
        /// ImageId becomes PhotoId.
        /// </summary>
        public APPFormContentPhotos(BIFormAnswerImage pItem, long pQuestionId, long pIndex)
        {
            Index = pIndex;
            FormDataId = pItem.FormDataId;
            QuestionId = pQuestionId;
            Data = pItem.Photo;
            PhotoId = pItem.ImageId;
            AnswerId = pItem.AnswerId;
            LocalId = GenerateId();
        }
        #region DB Fields
        [PrimaryKey]
        public string LocalId { get; set; }
        public long PhotoId { get; set; }
        public long Index { get; set; }
        public long FormDataId { get; set; }
        public long QuestionId { get; set; }
        public long AnswerId { get; set; }
        public string Data { get; set; }
        #endregion

        #region Local Fields
        [Ignore]
        public byte[] DataBytes { get; set; }

        [Ignore]
        public bool HasChanged { get; set; }
        #endregion

        /// <summary>
        /// E.g. FormDataId 12, QuestionId 7 and Index 2 give "12-7-2", so each photo slot of a
        /// question has its own row.
        /// </summary>
        public string GenerateId()
        {
            return FormDataId.ToString() +"-"+ QuestionId.ToString() + "-" + Index.ToString();
        }

        /// <summary>
        /// LocalId must be set first, and the default constructor leaves it unset.
        /// </summary>
        public override int GetHashCode()
        {
            return LocalId.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            APPFormContentPhotos pFormContentPhotos = obj as APPFormContentPhotos;
            return pFormContentPhotos != null && Equals(LocalId, pFormContentPhotos.LocalId);
        }
    }
}
