/*
 * Holds a customer note as a local SQLite row and converts it both ways with BICustomerNote. The
 * constructor copies seven fields in, and ToBICustomerNote copies the same seven back out.
 * Equality and hashing use NoteId only, so two notes with the same id compare equal even when
 * their text differs.
 */
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;

namespace SharedCore.Domain
{
    public class APPUserNote
    {
        [PrimaryKey]
        public long NoteId { get; set; }

        [ForeignKey(typeof(APPUser))]
        public long UserId { get; set; }

        public string Type { get; set; }

        public DateTime NoteDate { get; set; }

        public string CreatedBy { get; set; }

        public string Note { get; set; }

        public string IntCreatedBy { get; set; }

        public APPUserNote()
        {

        }

        /// <summary>
        /// UserId is read from the note itself, not supplied by the owning APPUser.
        /// </summary>
        public APPUserNote(BICustomerNote pItem)
        {
            NoteId = pItem.NoteId;
            UserId = pItem.UserId;
            Type = pItem.Type;
            NoteDate = pItem.NoteDate;
            CreatedBy = pItem.CreatedBy;
            Note = pItem.Note;
            IntCreatedBy = pItem.IntCreatedBy;
        }

        /// <summary>
        /// Copies back the same fields the constructor reads, so a round trip through both keeps
        /// all seven values.
        /// </summary>
        public BICustomerNote ToBICustomerNote()
        {
            return new BICustomerNote
            {
                NoteId = NoteId,
                UserId = UserId,
                Type = Type,
                NoteDate = NoteDate,
                CreatedBy = CreatedBy,
                Note = Note,
                IntCreatedBy = IntCreatedBy               
            };
        }

        public override int GetHashCode()
        {
            return NoteId.GetHashCode();
        }

        public override bool Equals(object obj) {
            var item = obj as APPUserNote;
            return item != null && object.Equals(NoteId, item.NoteId);
        }       


    }
}
