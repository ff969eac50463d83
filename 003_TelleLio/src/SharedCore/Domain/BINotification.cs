/*
 * Stores received notifications in a local SQLite table. The default constructor gives every
 * instance a fresh Guid, the current local time and an unread state. The dictionary constructor
 * runs that constructor first and then copies the payload text.
 */
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using SQLite;
using SQLiteNetExtensions;
using Newtonsoft.Json;

namespace SharedCore.Domain
{
    public class BINotification
    {
        /// <summary>
        /// The value stays 0 until the row is inserted, and SQLite then assigns the next one.
        /// </summary>
        [PrimaryKey, AutoIncrement, Indexed]
        public long Id { get; set; }
        public Guid NotificationGuid { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public DateTime ReceivedDate { get; set; }
        public bool IsRead { get; set; }
        public string LandingPage { get; set; }
        public string Link { get; set; }

        public BINotification()
        {
            NotificationGuid = Guid.NewGuid();
            ReceivedDate = DateTime.Now;
            IsRead = false;
        }

        /// <summary>
        /// Reads only the push payload's "body" and "subject" keys and ignores any others. A missing key leaves
        /// that property null.
        /// </summary>
        public BINotification(IDictionary<string, string> message)
            : this()
        {
            string body = "";
            if (message.TryGetValue("body", out body))
            {
                Body = body;
            }

            string subject = "";
            if (message.TryGetValue("subject", out subject))
            {
                Subject = subject;
            }
        }
    }
}
