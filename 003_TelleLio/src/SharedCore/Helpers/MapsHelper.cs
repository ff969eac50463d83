/*
 * Wraps the Maps web service to turn an address or postal code into coordinates, turn coordinates
 * back into address parts, and get travel distance and duration between two points. Each call
 * builds a query on MapsApiEndpoint, sends it through a new WebServiceBase and reads the JSON
 * reply. GetClosestDistanceByStaffLocations chains the others: it geocodes the mobile address and
 * each staff location, asks for the distance from each location, and keeps the smallest. Many
 * failures show up as a null result, an address holding only the given coordinates, or a distance
 * flagged invalid, rather than as exceptions.
 */
using Newtonsoft.Json;
using SharedCore.DataServices.Implementation;
using SharedCore.Domain;
using SharedCore.WebServices;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;

namespace SharedCore.Helpers
{
	public static class MapsHelper
	{
		/// <summary>
		/// The Maps web service address (a setting, so that a run can point it at this machine).
		/// </summary>
		public static string MapsApiEndpoint = "https://maps.googleapis.com/";
		
		/// <summary>
		/// Returns the coordinates of the last result whose types include one of the address-like
		/// types below, or null when the reply is empty or no result matches.
		/// </summary>
		public static async Task<MapCoordinates> GetCoordinates(APPAddress pAddress, string pApiKey)
		{
			MapCoordinates ret = null;
			double lat = 0;
			double lng = 0;

            WebServiceBase service = new WebServiceBase();
			// The address text is escaped because it can hold spaces, commas or other characters
			// with meaning in a query string.
			string uri = string.Format(MapsApiEndpoint + "maps/api/geocode/json?address={0}&sensor=false&key={1}", Uri.EscapeDataString(pAddress.ToString()), pApiKey);
			string sRsp = await service.MakeThirdPartyRequest(uri);

			if (!string.IsNullOrEmpty(sRsp))
			{
				dynamic x = JsonConvert.DeserializeObject(sRsp);

				bool locationFound = false;
				bool addrMatch = false;

				foreach (var result in x.results)
				{
					// Reset for each result, so a match in an earlier result does not carry over
					// to later ones.
					addrMatch = false;
					if (result.types != null)
					{
						foreach (var resultType in result.types)
						{
							if (resultType == "street_address" || resultType == "subpremise" || resultType == "premise" || resultType == "establishment" || resultType == "food" ||
								resultType == "point_of_interest" || resultType == "room" || resultType == "street_number" || resultType == "floor" || resultType == "general_contractor" ||
								resultType == "finance" || resultType == "health")
							{
								addrMatch = true;
							}
						}
					}

					if (addrMatch)
					{
						locationFound = true;
						// Later matches overwrite earlier ones: for results [street_address A,
						// route B, premise C], the coordinates of C are returned.
						lat = (double)result.geometry.location.lat;
						lng = (double)result.geometry.location.lng;
					}
				}

				if (!locationFound)
				{
					ret = null;
				}
				else
				{
					ret = new MapCoordinates(lat, lng);
				}
			}

			return ret;
		}

		/// <summary>
		/// Follows the same pattern as GetCoordinates, but the components filter limits the search
		/// to a postal code, and only results typed postal_code count.
		/// </summary>
		public static async Task<MapCoordinates> GetCoordinatesByPostalCode(string pPostalCode, string pApiKey)
		{
			MapCoordinates ret = null;
			double lat = 0;
			double lng = 0;

            WebServiceBase service = new WebServiceBase();
            string uri = string.Format(MapsApiEndpoint + "maps/api/geocode/json?key=" + pApiKey + "&components=postal_code:" + pPostalCode);
			string sRsp = await service.MakeThirdPartyRequest(uri);

			if (!string.IsNullOrEmpty(sRsp))
			{
				dynamic x = JsonConvert.DeserializeObject(sRsp);

				bool locationFound = false;
				bool addrMatch = false;

				foreach (var result in x.results)
				{
					addrMatch = false;
					if (result.types != null)
					{
						foreach (var resultType in result.types)
						{
							if (resultType == "postal_code")
							{
								addrMatch = true;
							}
						}
					}

					if (addrMatch)
					{
						locationFound = true;
						lat = (double)result.geometry.location.lat;
						lng = (double)result.geometry.location.lng;
					}
				}

				if (!locationFound)
				{
					ret = null;
				}
				else
				{
					ret = new MapCoordinates(lat, lng);
				}
			}

			return ret;
		}

		public static async Task<APPAddress> GetAddress(string pApiKey, double lat, double lng)
		{
			// The given coordinates are set first, so callers get them back even when the request
			// or the parsing fails.
			APPAddress retAddr = new APPAddress();
			retAddr.Latitude = lat;
			retAddr.Longitude = lng;

            WebServiceBase service = new WebServiceBase();
			string uri = string.Format(MapsApiEndpoint + $"maps/api/geocode/json?latlng={lat},{lng}&key={pApiKey}");
			string sRsp = await service.MakeThirdPartyRequest(uri);

			if (!string.IsNullOrEmpty(sRsp))
			{
				try
				{
					var myDeserializedClass = Newtonsoft.Json.JsonConvert.DeserializeObject<GoogleBaseResult>(sRsp);

					// Each part is taken from the first result that has a component of that type,
					// so city, country, province and postal code may come from different results.
					var cityRes = myDeserializedClass.results.Where(r => r.address_components.Any(t => t.types.Contains("locality"))).FirstOrDefault();
					//lets retrieve the city associated with the types
					if (cityRes != null)
					{
						retAddr.City = cityRes.address_components.FirstOrDefault(f => f.types.Contains("locality")).long_name;
					}

					var countryRes = myDeserializedClass.results.Where(r => r.address_components.Any(t => t.types.Contains("country"))).FirstOrDefault();
					//lets retrieve the country associated with the types
					if (countryRes != null)
					{
						retAddr.CountryName = countryRes.address_components.FirstOrDefault(f => f.types.Contains("country")).long_name;
						// CountryName gets the long form and CountryCode the short form of the
						// same country component.
						retAddr.CountryCode = countryRes.address_components.FirstOrDefault(f => f.types.Contains("country")).short_name;
					}

					//lets get the province
					var provinceRes = myDeserializedClass.results.Where(r => r.address_components.Any(t => t.types.Contains("administrative_area_level_1"))).FirstOrDefault();
					if (provinceRes != null)
					{
						retAddr.ProvinceName = provinceRes.address_components.FirstOrDefault(f => f.types.Contains("administrative_area_level_1")).long_name;
						retAddr.ProvinceCode = provinceRes.address_components.FirstOrDefault(f => f.types.Contains("administrative_area_level_1")).short_name;
					}

					//lets get the postal code
					var postalRes = myDeserializedClass.results.Where(r => r.address_components.Any(t => t.types.Contains("postal_code"))).FirstOrDefault();
					if (postalRes != null)
					{
						retAddr.PostalCode = postalRes.address_components.FirstOrDefault(f => f.types.Contains("postal_code")).long_name;
					}
				}
				catch (Exception ex)
				{
					// Fields assigned before the exception stay set on the returned address.
					Console.WriteLine("There was an issue extracting address from result.");
				}
			}

			return retAddr;
		}

		/// <summary>
		/// Gets the distance between two coordinates by making a request to
		/// Google Distance Matrix API
		/// </summary>
		public static async Task<MapDistance> GetDistanceInMeters(MapCoordinates pFromCoord, MapCoordinates pToCoord, string pGoogleApiKey)
		{
			MapDistance rvalue = new MapDistance();

            WebServiceBase service = new WebServiceBase();
            // The en-CA culture writes a period as the decimal point, so 45.5 becomes "45.5", not
            // "45,5", and the comma in the query only separates latitude from longitude.
            string sFromLat = pFromCoord.Latitude.ToString(new CultureInfo("en-CA"));
			string sFromLng = pFromCoord.Longitude.ToString(new CultureInfo("en-CA"));
			
			string sToLat = pToCoord.Latitude.ToString(new CultureInfo("en-CA"));
			string sToLng = pToCoord.Longitude.ToString(new CultureInfo("en-CA"));

			var url = string.Format(MapsApiEndpoint + "maps/api/distancematrix/json?origins={0},{1}&destinations={2},{3}&key={4}", sFromLat, sFromLng, sToLat, sToLng, pGoogleApiKey);
			string sRsp = await service.MakeThirdPartyRequest(url);

			try
			{
				// An empty reply leaves the default values in place and does not set IsInvalid.
				if (!string.IsNullOrEmpty(sRsp))
				{
					dynamic degreesdistance = JsonConvert.DeserializeObject(sRsp);

					// With one origin and one destination, the reply has one row holding one
					// element; a missing element or field throws and sets IsInvalid in the catch.
					rvalue.DistanceMetres = (double)degreesdistance.rows[0].elements[0].distance.value;
					// The reply gives the duration in seconds, so a value of 900 becomes 15
					// minutes.
					rvalue.DurationMin = (double)degreesdistance.rows[0].elements[0].duration.value / 60;
				}
			}
			catch (Exception ex)
			{
				rvalue.IsInvalid = true;
			}
			return rvalue;
		}

		/// <summary>
		/// Returns null when the user is not found, the mobile address cannot be geocoded, no
		/// location yields a valid distance, or any step throws.
		/// </summary>
		public static async Task<MapDistance> GetClosestDistanceByStaffLocations(APPAddress pMobileAddress, long pStaffId, string pGoogleAPIKey)
		{
			MapDistance rvalue = null;
			try
			{
				List<MapDistance> closestLocationDistances = new List<MapDistance>();

				var mobUserSvc = await APPUserService.NewService();
				var user = await mobUserSvc.GetWithChildren(pStaffId, true);
				if (user == null)
				{
					return null;
				}

				// The mobile address is geocoded once and reused for every location.
				var mobileAddrCord = await GetCoordinates(pMobileAddress, pGoogleAPIKey);
				if (mobileAddrCord != null)
				{
					//loop through and get each EMP location's coordinates.
					foreach (var loc in user.EmployedLocations)
					{
						//we do not calculate travel to home/general location
						if (loc.LocationId > 0)
						{
							var coord = await GetCoordinates(loc.Address, pGoogleAPIKey);
							if (coord != null)
							{
								// Distance is measured from the staff location to the mobile
								// address; FromLocationId records which location the result
								// belongs to.
								var distRsp = await GetDistanceInMeters(coord, mobileAddrCord, pGoogleAPIKey);
								distRsp.FromLocationId = loc.LocationId;

								// A distance flagged invalid carries no real value, so it is not
								// ranked.
								if (!distRsp.IsInvalid)
								{
									closestLocationDistances.Add(distRsp);
								}
							}
						}
					}
				}

				//order the location distance list
				// and return the top item.
				var firstDist = closestLocationDistances.OrderBy(o => o.DistanceKM).FirstOrDefault();
				// OrderBy is stable, so on equal DistanceKM values the location that came first in
				// EmployedLocations wins.
				if (firstDist != null)
				{
					rvalue = firstDist;
				}
			}
			catch (Exception ex)
			{
				// The catch only writes the stack trace; rvalue is still null at this point, so
				// the caller receives null.
				Console.WriteLine(ex.StackTrace);
			}

			return rvalue;
		}
	}
}
