using System;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// One status a repair job entered, with the time it entered it.
    /// </summary>
    public class JobAdminStatusHistory
    {
        public string Status { get; set; }
        public DateTime EnteredStatusOn { get; set; }
    }
}
