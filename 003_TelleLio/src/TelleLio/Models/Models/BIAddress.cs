/*
 * Address model with three formatters. Each joins the three address lines and trims the result,
 * then lays out city, province, postal code and country in its own way: one line, a multi-line
 * block, or an HTML email fragment.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIAddress : BaseModel
    {
        /// <summary>
        /// AddressType starts as an empty BIAddressType, so reading AddressType.AddressTypeId on a
        /// fresh instance gives 0 rather than a null reference.
        /// </summary>
        public BIAddress()
        {
            AddressType = new BIAddressType();
        }

        public long AddressId { get; set; }

        public BIAddressType AddressType { get; set; }

        public string Address1 { get; set; }

        public string Address2 { get; set; }

        public string Address3 { get; set; }

        public string City { get; set; }

        public string Province { get; set; }

        public string ProvinceName { get; set; }

        public string ProvinceCode { get; set; }

        public string PostalCode { get; set; }

        public string Country { get; set; }

        public string CountryName { get; set; }

        public string CountryCode { get; set; }

        public string TimeZone { get; set; }

        public decimal? Latitude { get; set; }

        public decimal? Longitude { get; set; }

        public long? ClosestLocationId { get; set; }

        public decimal? ClosestLocationDistanceKm { get; set; }

        public long? ClosestLocationDurationMin { get; set; }

        /// <summary>
        /// Null parts format as empty, and Trim only strips the ends, so with Address2 and Address3
        /// null the first part is just Address1. The result reads "lines, City ProvinceName
        /// PostalCode, CountryName".
        /// </summary>
        public override string ToString()
        {
            string Addr = string.Format("{0} {1} {2}", Address1, Address2, Address3).Trim();
            return string.Format("{0}, {1} {2} {3}, {4}", Addr, City, ProvinceName, PostalCode, CountryName);
        }

        /// <summary>
        /// Address1 sits alone on the first line. With Address2 and Address3 null, "X\n " trims to
        /// "X". This format uses ProvinceCode and puts CountryName before PostalCode.
        /// </summary>
        public string ToBlockString()
        {
            string Addr = string.Format("{0}\n{1} {2}", Address1, Address2, Address3).Trim();
            return string.Format("{0}\n{1}, {2}\n{3}, {4}", Addr, City, ProvinceCode, CountryName, PostalCode);
        }

        /// <summary>
        /// Uses an HTML &lt;br/&gt; break between the street lines and ProvinceCode, and leaves out
        /// the country.
        /// </summary>
        public string ToStringForEmail()
        {
            string Addr = string.Format("{0} {1} {2}", Address1, Address2, Address3).Trim();
            return string.Format("{0}<br/>{1}, {2} {3}", Addr, City, ProvinceCode, PostalCode);
        }
    }

    /// <summary>
    /// Carries coordinates and a computed distance for one address id; unlike BIAddress, its
    /// coordinates are non-nullable.
    /// </summary>
    public class BIAddressDistance
    {
        public decimal latitude { get; set; }

        public decimal longitude { get; set; }

        public long AddressId { get; set; }

        public double distance { get; set; }
    }

    public class BIAddressType : BaseModel
    {
        public long AddressTypeId { get; set; }

        public string AddressTypeName { get; set; }
    }
}
