/*
 * Mirrors one geocoding response entry. Each entry has address components, each with a long name,
 * a short name and type tags, and a geometry holding a location's lat and lng. The snake_case
 * names match the JSON keys.
 */
using System.Collections.Generic;

namespace SharedCore.Domain
{
    public class GooglePostalCodeModel
    {                
        public IEnumerable<_address_component_item> address_components { get; set; }
        public _geometry geometry { get; set; }
        

        public class _address_component_item 
        {
            public string long_name { get; set; }
            public string short_name { get; set; }
            public IEnumerable<string> types { get; set; }
        }

        public class _geometry 
        {            
            public _location location { get; set; }

            public class _location 
            {            
                /// <summary>
                /// Coordinates are held as decimal here, whereas MapCoordinates uses double.
                /// </summary>
                public decimal lat { get; set; }
                public decimal lng { get; set; }
            }
        }
    }
}
