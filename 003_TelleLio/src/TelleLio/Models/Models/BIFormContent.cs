/*
 * One question of a form together with the answer posted for it; AnswerValues and PostedAnswer
 * start as empty string lists.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BIFormContent : BaseModel
    {
        public BIFormContent()
        {
            AnswerValues = new List<string>();
            PostedAnswer = new List<string>();
        }

        public long QuestionId { get; set; }
        public int Sequence { get; set; }
        public string QuestionType { get; set; }
        public int? QuestionNumber { get; set; }
        public string QuestionDescription { get; set; }
        public bool IsRequired { get; set; }
        public string AnswerType { get; set; }
        public List<string> AnswerValues { get; set; }
        /// <summary>
        /// JumpOnAnswer is a string and JumpTo a nullable long; a null JumpTo means no jump target
        /// is set.
        /// </summary>
        public string JumpOnAnswer { get; set; }
        public long? JumpTo { get; set; }
        public long AnswerId { get; set; }
        public List<string> PostedAnswer { get; set; }
        public string PostedImage { get; set; }
        public long NumberOfPhotos { get; set; }
    }
}
