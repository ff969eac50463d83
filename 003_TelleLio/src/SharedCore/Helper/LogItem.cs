/*
 * Describes one row of the SQLite log table: an auto-numbered key plus the message, stack text and
 * local time of logging.
 */
using System;
using SQLite;

namespace SharedCore.Helper
{
    /// <summary>
    /// One log row in the local database.
    /// </summary>
    public class LogItem
    {
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }
        public string Message { get; set; }
        public string StackMessage { get; set; }
        public DateTime DateLogged { get; set; }

        public LogItem() { }

        public LogItem(string pMessage, string pStack)
        {
            Message = pMessage;
            StackMessage = pStack;
            // Local time from DateTime.Now, not UTC.
            DateLogged = DateTime.Now;
        }
    }
}
