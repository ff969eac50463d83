/*
 * One activity log entry for a package purchase: type, title, description, acting user id, log
 * time with its time zone name, and an error flag.
 */
using System;

namespace TelleLio.Models.Models
{
	public class BIPackagePurchaseActivity : BaseModel
    {
        public BIPackagePurchaseActivity()
        {

        }

		public Int64 ActivityId { get; set; }

		public Int64 CompanyId { get; set; }

		public String ActivityType { get; set; }

		public String Title { get; set; }

		public String Description { get; set; }

		public Int64 ActivityUser { get; set; }

		public DateTime LogDateTime { get; set; }

		public String TimeZone { get; set; }

		public Int64 PackagePurchaseId { get; set; }

		public Boolean IsError { get; set; }
    }
}
