/*
 * Opening hours for one day at a location: an open flag, plus start and end times serialized
 * through TimeSpanJsonConverter.
 */
#region

using System;
using TelleLio.Models.Converters;
using Newtonsoft.Json;

#endregion

namespace TelleLio.Models.Models
{
    public class BICompanyLocationHours : BaseModel
    {
        public BICompanyLocationHours()
        {
        }

        /// <summary>
        /// DayOfWeek is a long, not the System.DayOfWeek enum.
        /// </summary>
        public long DayOfWeek { get; set; }
        public bool IsOpen { get; set; }
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan StartTime { get; set; }
        [JsonConverter(typeof(TimeSpanJsonConverter))]
        public TimeSpan EndTime { get; set; }
    }
}
