/*
 * Request shape naming one cart appointment and the add-on ids to remove from it. The list starts
 * empty, so no removals is the default.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICartAppointmentUpdate
    {
        public BICartAppointmentUpdate()
        {
            AddOnsToRemove = new List<Int64>();
        }

        public Int64 AppointmentId { get; set; }

        public List<Int64> AddOnsToRemove { get; set; }

    }
}
