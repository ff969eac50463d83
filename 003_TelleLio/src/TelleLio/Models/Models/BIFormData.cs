#region

using System;
using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Filled-in form instance for a user, optionally tied to a service or appointment.
    /// </summary>
    public class BIFormData : BaseModel
    {
        public BIFormData()
        {
            Content = new List<BIFormContent>();
        }

        public long Id { get; set; }
        public long? ServiceId { get; set; }
        public long? AppointmentId { get; set; }
        public long UserId { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime? UpdateDate { get; set; }
        /// <summary>
        /// For Forms, the date that the form was submitted.  The Form's UpdateDate
        /// may be a later date depending on if the customer makes any edits. This
        /// date is typically the most relevant for reporting and validation purposes.
        /// </summary>
        public DateTime? SubmitDate { get; set; }
        public string UpdateBy { get; set; }
        public string Status { get; set; }
        public DateTime? ExpiryDate { get; set; }
        /// <summary>
        /// LinkObj and LinkId together name the entity this form data is attached to.
        /// </summary>
        public string LinkObj { get; set; }
        public long LinkId { get; set; }
        public List<BIFormContent> Content { get; set; }
    }
}
