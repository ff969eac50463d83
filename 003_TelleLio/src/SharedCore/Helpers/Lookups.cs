/*
 * Fetches lookup lists from web services and picks parts of them: the country list, one country's
 * provinces from a tree of BILookup nodes, and the time zone children. An empty service result
 * comes back as a new empty list rather than the service's own.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using TelleLio.Models.Models;
using BookItCore.AppLocalization;
using SharedCore.WebServices;

namespace SharedCore.Helpers
{
    public static class Lookups
    {


        public static async Task<List<BICountry>> GetCountries()
        {
            List<BICountry> rvalue = new List<BICountry>();

            var service = new WebHandler();

            var serviceReturn = await DataHelper.GetCountries();
            if (serviceReturn.Countries.Count > 0)
            {
                rvalue = serviceReturn.Countries;
            }

            return rvalue;
        }

        /// <summary>
        /// Matches Code exactly, including case, and returns the first match's own Children list,
        /// not a copy. With no match the result is a new empty list.
        /// </summary>
        public static List<BILookup> GetProvinceFromCountry(List<BILookup> countries, string countryCode)
        {
            var prov = new List<BILookup>();
            foreach (var child in countries)
            {
                if (child.Code == countryCode)
                {
                    prov = child.Children;
                    break;
                }
            }
            return prov;
        }

        public static async Task<List<BILookup>> GetTimeZones()
        {
            var lookups = new List<BILookup>();
            var service = new WebHandler();

            var timezones = await service.GetTimeZones();
            if (timezones.Lookups.Count > 0)
            {
                // Only the children of the first returned lookup are used.
                lookups = timezones.Lookups[0].Children;
            }
            return lookups;
        }
    }
}
