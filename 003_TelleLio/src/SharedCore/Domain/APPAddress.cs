/*
 * Holds a postal address as a SQLite row keyed by AddressId. It converts to and from the BIAddress
 * model and formats the address as one-line or multi-line text. Equals and GetHashCode both use
 * AddressId only, so two addresses with different text but the same id count as the same item.
 */
using System;
using TelleLio.Models.Models;
using SQLite;
				
namespace SharedCore.Domain
{


	public class APPAddress
	{
		[PrimaryKey, Indexed]
		public long AddressId { get; set; }

		public string Address1 { get; set; }

		public string Address2 { get; set; }

		public string Address3 { get; set; }

		public string City { get; set; }

		public string ProvinceCode { get; set; }

		public string ProvinceName { get; set; }

		public string PostalCode { get; set; }

		public string CountryCode { get; set; }

		public string CountryName { get; set; }

		public string TimeZone { get; set; }

		public double? Latitude { get; set; }

		public double? Longitude { get; set; }


		/// <summary>
		/// Not stored as a column. It is true only when Address1, City, ProvinceCode, CountryCode
		/// and PostalCode are all non-empty; Address2, Address3 and the names may be blank.
		/// </summary>
		[Ignore]
		public bool IsComplete
		{
			get
			{
				bool rvalue = true;
				if (String.IsNullOrEmpty(Address1) || String.IsNullOrEmpty(City)
					|| String.IsNullOrEmpty(ProvinceCode) || String.IsNullOrEmpty(CountryCode) || String.IsNullOrEmpty(PostalCode)
					)
				{
					rvalue = false;
				}
				return rvalue;

			}

		}

		public APPAddress()
		{
			AddressId = 0;
		}

		/// <summary>
		/// Latitude and Longitude are not copied from pRet and stay null.
		/// </summary>
		public APPAddress(BIAddress pRet)
		{
			AddressId = pRet.AddressId;

			Address1 = pRet.Address1;

			Address2 = pRet.Address2;

			Address3 = pRet.Address3;

			City = pRet.City;

			// Falls back to Province when ProvinceCode is empty, and to Country for CountryCode
			// below.
			ProvinceCode = string.IsNullOrEmpty(pRet.ProvinceCode) ?  pRet.Province : pRet.ProvinceCode;

			ProvinceName = pRet.ProvinceName;

			CountryCode = string.IsNullOrEmpty(pRet.CountryCode) ? pRet.Country : pRet.CountryCode;

			CountryName = pRet.CountryName;

			PostalCode = pRet.PostalCode;

			TimeZone = pRet.TimeZone;

		}



        public override int GetHashCode()
        {
            return AddressId.GetHashCode();
        }


		public override bool Equals(object obj)
        {
            var item2 = obj as APPAddress;

            if (item2 == null)
                return false;

            return Object.Equals(this.AddressId, item2.AddressId);
        }



		public override string ToString()
		{
			// Null parts format as empty text, and Trim removes only outer spaces. So when
			// Address2 is empty and Address3 is set, a double space stays inside the line.
			var address = string.Format("{0} {1} {2}", Address1, Address2, Address3).Trim();

			return String.Format("{0}, {1} {2} {3}, {4}", address, City, ProvinceName, PostalCode, CountryName);
		}

		public string ToBlockString()
		{
			var address = string.Format("{0}\n{1} {2}", Address1, Address2, Address3).Trim();

			// Uses the province code rather than its name, and puts the postal code after the
			// country name.
			return String.Format("{0}\n{1}, {2}\n{3}, {4}", address, City, ProvinceCode, CountryName, PostalCode);
		}

		public BIAddress ToBIAddress()
		{
			
			BIAddress addressCopy = new BIAddress();
			addressCopy.Address1 = Address1;
			addressCopy.Address2 = Address2;
			addressCopy.Address3 = Address3;
			addressCopy.AddressId = AddressId;
			addressCopy.City = City;
			addressCopy.ProvinceCode = ProvinceCode;
			addressCopy.ProvinceName = ProvinceName;
			// Writes the code into both Province and ProvinceCode, and into both Country and
			// CountryCode, so the fallback in the mapping constructor reads the same value back.
			// Latitude and Longitude are not carried over.
			addressCopy.Province = ProvinceCode;
			addressCopy.Country = CountryCode;
			addressCopy.CountryCode = CountryCode;
			addressCopy.CountryName = CountryName;
			addressCopy.PostalCode = PostalCode;
			addressCopy.TimeZone = TimeZone;

			return addressCopy;
		}


	}
}
