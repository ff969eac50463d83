/*
 * Describes one company location: its name, contact person, email and phone, coordinates, a postal
 * address and a list of opening-hours entries.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICompanyLocation : BaseModel
    {
        #region Properties

        public long LocationId { get; set; }
        public long CompanyId { get; set; }
        public string LocationName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public String PhoneNumber { get; set; }
        /// <summary>
        /// Latitude and Longitude are decimals that default to 0 when unset, so 0 cannot be told
        /// apart from a missing value.
        /// </summary>
        public Decimal Latitude { get; set; }
        public Decimal Longitude { get; set; }
        public BIAddress Address { get; set; }
        public List<BICompanyLocationHours> Hours { get; set; }
        #endregion Properties

        #region Constructors

        public BICompanyLocation()
        {
            // Address and Hours start as empty objects, so callers can fill them without null
            // checks.
            Address = new BIAddress();
            Hours = new List<BICompanyLocationHours>();
        }

        #endregion Constructors
    }
}
