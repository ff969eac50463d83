/*
 * Request to search companies by address id, text, city, country and coordinates. It signs only
 * the base entries and defines no Validate, so CoreRequestModel's checks apply.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class SearchCompanyRequest : CoreRequestModel
    {
        public long AddressId { get; set; }

        public string SearchText { get; set; }

        /// <summary>
        /// City, Country, Latitude and Longitude are public fields, not properties, which some
        /// serializers and binders skip by default.
        /// </summary>
        public string City;

        public string Country;

        public double Latitude;

        public double Longitude;


        public SearchCompanyRequest() : base()
        {
           
        }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<string, string> values = base.GetDictionary();
            GenerateSigningString(pApiKey, values);
        }
    }
}
