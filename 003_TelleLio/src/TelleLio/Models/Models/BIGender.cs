/*
 * Gender option for a company, with a display name, a code and an active flag.
 */
#region

using System;

#endregion

namespace TelleLio.Models.Models
{
    public class BIGender : BaseModel
    {
        public BIGender()
        {
        }

        public long Id { get; set; }

        public String DisplayName { get; set; }

        public String Code { get; set; }

        public long CompanyId { get; set; }

        public bool Active { get; set; }
    }
}
