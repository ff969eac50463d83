/*
 * Holds one activity record as settable properties: the user and company, an activity type, a
 * referenced item given by ReferenceId with ReferenceType, a name and description, and a date with
 * a separate TimeZone string.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIActivityHistory : BaseModel
    {
        #region Properties

        public long ActivityId { get; set; }
        public long UserId { get; set; }
        public long CompanyId { get; set; }
        public string ActivityType { get; set; }
        /// <summary>
        /// ReferenceId only has meaning together with ReferenceType, since the id alone does not
        /// say which kind of item it points at.
        /// </summary>
        public long ReferenceId { get; set; }
        public string ReferenceType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public DateTime Date { get; set; }
        public string TimeZone { get; set; }
        public string PaymentType { get; set; }

        #endregion Properties

        #region Constructors

        public BIActivityHistory()
        {
        }

        #endregion Constructors
    }
}
