#region

using System;

#endregion

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Image attached to a form answer, linked by FormId, FormDataId and AnswerId.
    /// </summary>
    public class BIFormAnswerImage : BaseModel
    {
        public BIFormAnswerImage()
        {
        }

        /// <summary>
        /// Identifier of the <see cref="BIForm"/> 
        /// </summary>
        public long FormId { get; set; }

        public long FormDataId { get; set; }

        public long ImageId { get; set; }

        public long AnswerId { get; set; }

        /// <summary>
        /// Added Date
        /// </summary>
        public DateTime AddedOn { get; set; }

        /// <summary>
        /// Added By.
        /// </summary>
        public BIUser AddedBy { get; set; }

        /// <summary>
        /// Photo holds the image as a string.
        /// </summary>
        public string Photo { get; set; }
    }
}
