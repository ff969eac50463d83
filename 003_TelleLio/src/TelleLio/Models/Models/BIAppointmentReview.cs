/*
 * Review of a finished appointment: rating, comments, author, time, the service reviewed, and
 * optional location and employee references.
 */
using System;

namespace TelleLio.Models.Models
{
    //This is the model for writing appoinments -REVIEW
    public class BIAppointmentReview :BaseModel
    {
        /// <summary>
        /// Service is created empty so Service.* reads do not throw. LocationId and EmployeeId are
        /// nullable and stay null when a review has neither.
        /// </summary>
        public BIAppointmentReview()
        {
            Service = new BIService();
        }

        public long ReviewId { get; set; }
        public decimal Rating { get; set; }
        public string CreatedBy { get; set; }
        public DateTime CreatedOn { get; set; }
        public long AppointmentId { get; set; }
        public BIService Service { get; set; }
        public string Comments { get; set; }
        public string EmployeeName { get; set; }
        public string LocationName { get; set; }
        public long? LocationId { get; set; }
        public long? EmployeeId { get; set; }
    }
}
