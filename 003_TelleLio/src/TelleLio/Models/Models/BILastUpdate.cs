/*
 * Keeps a last-updated time for each app area as a list of key and date pairs. AddUpdateFor
 * records times; GetUpdateFor and the named helpers read them back. A list is used instead of a
 * dictionary, so lookups are linear scans. Keys stay unique only because every write goes through
 * AddUpdateFor.
 */
using TelleLio.Models.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TelleLio.Models.Models
{
    public class BILastUpdateItem
    {
        public BILastUpdateItem() { }

        public long Key { get; set; }
        public DateTime Value { get; set; }
    }

    public class BILastUpdate
    {
        public BILastUpdate()
        {
            UpdateCollection = new List<BILastUpdateItem>();
        }

        public List<BILastUpdateItem> UpdateCollection { get; set; }

        /// <summary>
        /// Upsert. If an item with this key exists, it overwrites its Value and returns. Otherwise
        /// it appends a new item. Setting area 3 twice leaves one item holding the later date.
        /// </summary>
        public void AddUpdateFor(long pArea, DateTime pDate)
        {
           
            if(UpdateCollection.Where(r => r.Key == pArea).FirstOrDefault() != null)
            {
                UpdateCollection.Where(r => r.Key == pArea).FirstOrDefault().Value = pDate;
                return;
            }

            // Reached only when no item has this key, so adding here cannot create a duplicate.
            BILastUpdateItem item = new BILastUpdateItem()
            {
                Key = pArea,
                Value = pDate
            };

            UpdateCollection.Add(item);
        }

        /// <summary>
        /// Returns the first matching item's date, or DateTime.MinValue when the area was never
        /// recorded. Callers can compare against MinValue to tell "never updated" apart from a real
        /// time.
        /// </summary>
        public DateTime GetUpdateFor(long pArea)
        {
            BILastUpdateItem item = UpdateCollection.Where(r => r.Key == pArea).FirstOrDefault();

            if (item != null)
                return item.Value;
            else
                return DateTime.MinValue;
        }

        /// <summary>
        /// These helpers pass a fixed BIAppAreas key to GetUpdateFor. They return MinValue for
        /// areas not yet recorded.
        /// </summary>
        public DateTime PackageLastUpdate()
        {
            return GetUpdateFor(BIAppAreas.Packages);
        }

        public DateTime ClassLastUpdate()
        {
            return GetUpdateFor(BIAppAreas.Classes);
        }

        public DateTime ServiceLastUpdate()
        {
            return GetUpdateFor(BIAppAreas.Services);
        }

        public DateTime ClientLastUpdate()
        {
            return GetUpdateFor(BIAppAreas.Clients);
        }

        public DateTime StaffLastUpdate()
        {
            return GetUpdateFor(BIAppAreas.Staff);
        }
    }
}
