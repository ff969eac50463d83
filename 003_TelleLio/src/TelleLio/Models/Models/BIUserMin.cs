/*
 * Minimal user record: id, name, and contact details as country code, phone number and email.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIUserMin
    {
        public BIUserMin()
        {

        }

        public Int64 UserId { get; set; }

        public String FirstName { get; set; }

        public String LastName { get; set; }

		public String CountryCode { get; set; }

		public String PhoneNumber { get; set; }

		public String Email { get; set; }
	}
}
