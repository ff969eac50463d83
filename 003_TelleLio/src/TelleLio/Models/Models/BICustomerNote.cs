/*
 * Customer note with author, dates, title, text and time zone, plus separate lists of photo and
 * file resources, both empty on construction.
 */
#region

using System;
using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BICustomerNote : BaseModel
    {
        public BICustomerNote()
        {
            PhotoResources = new List<BICustomerNoteResource>();
            FileResources = new List<BICustomerNoteResource>();
        }

        public long NoteId { get; set; }
        public long UserId { get; set; }
        public String Type { get; set; }
        public DateTime NoteDate { get; set; }
        public String CreatedBy { get; set; }
        public String Title { get; set; }
        public String Note { get; set; }
        public string IntCreatedBy { get; set; }
        public string IntData { get; set; }
        /// <summary>
        /// EditedOn stays null until an edit date is set, so it can be told apart from NoteDate;
        /// EditedBy is a separate string.
        /// </summary>
        public DateTime? EditedOn { get; set; }
        public String EditedBy { get; set; }
        public String TimeZone { get; set; }
        public List<BICustomerNoteResource> PhotoResources { get; set; }
        public List<BICustomerNoteResource> FileResources { get; set; }
    }
}
