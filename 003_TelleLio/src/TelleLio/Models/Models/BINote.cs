/*
 * Holds one note attached to an appointment: its title, content, creation time and creator.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BINote : BaseModel
    {
        #region Properties

        public long NoteId { get; set; }
        public long AppointmentId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public DateTime CreatedOn { get; set; }
        /// <summary>
        /// CreatedBy is stored as a string, not as a user id.
        /// </summary>
        public string CreatedBy { get; set; }

        #endregion Properties

        #region Constructors

        public BINote()
        {
        }

        #endregion Constructors
    }
}
