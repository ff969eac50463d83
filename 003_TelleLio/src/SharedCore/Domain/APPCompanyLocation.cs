/*
 * Represents a company location as a SQLite row keyed by LocationId, with its relationships
 * declared through SQLite-Net Extensions attributes. The address is linked one-to-one by AddressId
 * and loaded with the location on cascading reads. Services and employees are many-to-many through
 * the ServiceLocations and EmployeeLocations link tables. Equality and hashing use LocationId
 * only.
 */
using System.Collections.Generic;
using TelleLio.Models.Models;
using SQLite;
using SQLiteNetExtensions.Attributes;

namespace SharedCore.Domain
{
    public class APPCompanyLocation
    {
        public APPCompanyLocation()
        {
            LocationId = 0;
            CompanyId = 0;
            LocationName = "";
            FirstName = "";
            LastName = "";
            Email = "";
            AddressId = 0;
        }

        /// <summary>
        /// Requires pRet.Address to be non-null, since its id, its fields and the time zone are all
        /// read from it.
        /// </summary>
        public APPCompanyLocation(BICompanyLocation pRet)
        {
            LocationId = pRet.LocationId;
            CompanyId = pRet.CompanyId;
            LocationName = pRet.LocationName;
            FirstName = pRet.FirstName;
            LastName = pRet.LastName;
            Email = pRet.Email;
            CountryCode = pRet.CountryCode;
            PhoneNumber = pRet.PhoneNumber;
            AddressId = pRet.Address.AddressId;
            Address = new APPAddress(pRet.Address);
            // The location's coordinates are written onto the address after it is built, so they
            // replace whatever the address constructor set.
            Address.Latitude = (double)pRet.Latitude;
            Address.Longitude = (double)pRet.Longitude;
            Timezone = pRet.Address.TimeZone;
        }

        [PrimaryKey, Indexed]
        public long LocationId { get; set; }
        public long CompanyId { get; set; }
        public string LocationName { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CountryCode { get; set; }
        public string PhoneNumber { get; set; }
        public string Timezone { get; set; }
        [ForeignKey(typeof(APPAddress))]
        public long AddressId { get; set; }
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead)]
        public APPAddress Address { get; set; }

        [ManyToMany(typeof(ServiceLocations))]
        public List<APPService> Services { get; set; }

        [ManyToMany(typeof(EmployeeLocations))]
        public List<APPUser> Employees { get; set; }

        public override int GetHashCode()
        {
            return this.LocationId.GetHashCode();
        }

        /// <summary>
        /// The static object.Equals compares the two LocationId values by value after boxing.
        /// </summary>
        public override bool Equals(object obj)
        {
            var pl = obj as APPCompanyLocation;
            return pl != null && Equals(LocationId, pl.LocationId);
        }

    }
}
