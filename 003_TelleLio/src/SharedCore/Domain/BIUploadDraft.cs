/*
 * Persists an in-progress post upload as a local SQLite row with an auto-incremented Id. The row
 * covers content, media, audience, push and SMS, scheduling and discount options. Each recipient
 * list is excluded from the table and paired with a string column whose name ends in Json. This
 * class does no conversion between a list and its column, so list contents reach the database only
 * through whatever text is placed in those columns.
 */
using System;
using System.Collections.Generic;
using SQLite;
using Newtonsoft.Json;

namespace SharedCore.Domain
{    
    public class BIUploadDraft
    {                
        [PrimaryKey, AutoIncrement, Indexed]
        public long Id { get; set; }
        public long PostId { get; set; }
        public string Title { get; set; }
        public string Content { get; set; }
        public string Code { get; set; }
        public string Link { get; set; }
        public string VideoLink { get; set; }
        public string FileUrl { get; set; }
        public int MediaType { get; set; }
        public int Section { get; set; }
        public long AlbumId { get; set; }
        public string Album { get; set; }
        public bool PublicContent { get; set; }
        public decimal? ContentPrice { get; set; }
        public bool PushEnabled { get; set; }
        public bool SmsEnabled { get; set; }
        public string PushContent { get; set; }
        public string RecipientOption { get; set; }
        public bool DelayedUpload { get; set; }
        public DateTime? UploadDateTime { get; set; }
        public decimal? PromoPrice { get; set; }
        public bool PromoPriceIsDollarValue { get; set; }
        public string LandingPage { get; set; }
        public string Service { get; set; }
        public DateTime ManualDate { get; set; }
        public DateTime ManualDateRangeStart { get; set; }
        public DateTime ManualDateRangeEnd { get; set; }

        /// <summary>
        /// This list is not stored; after a row is read back it is the empty list created by the
        /// constructor and stays empty unless a caller refills it.
        /// </summary>
        [Ignore]
        public List<string> RecipientServices { get; set; }
        public string RecipientServicesJson { get; set; }
        [Ignore]
        public List<string> RecipientLoyalties { get; set; }
        public string RecipientLoyaltiesJson { get; set; }
        [Ignore]
        public List<string> RecipientNames { get; set; }
        public string RecipientNamesJson { get; set; }
        [Ignore]
        public List<string> RecipientAppointments { get; set; }
        public string RecipientAppointmentsJson { get; set; }

        public string ActionButton { get; set; }
        public bool IsDiscounted { get; set; }
        public decimal Discount { get; set; }
        public bool DiscountIsDollarValue { get; set; }
        public string DiscountCode { get; set; }
        public DateTime? Expiry { get; set; }
        public bool Expires { get; set; }

        public bool IsDraft { get; set; }
        
        /// <summary>
        /// This value is not stored, so it is zero on every row read from the database.
        /// </summary>
        [Ignore]
        public TimeSpan CountDownRemaining { get; set; }

        /// <summary>
        /// New drafts start with push, SMS and public content enabled, IsDraft true, PostId 0 and
        /// four empty recipient lists, so callers can add to the lists without null checks.
        /// </summary>
        public BIUploadDraft() 
        {
            MediaType = 0;
            PostId = 0;
            PushEnabled = true;
            SmsEnabled = true;
            PublicContent = true;            
            IsDraft = true;
            RecipientNames = new List<string>();
            RecipientAppointments = new List<string>();
            RecipientLoyalties = new List<string>();
            RecipientServices = new List<string>();
        }
    }
}
