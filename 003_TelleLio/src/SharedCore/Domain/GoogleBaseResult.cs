/*
 * Holds the list under the lowercase name results, which lines it up with that JSON key.
 */
using System.Collections.Generic;

namespace SharedCore.Domain
{
    public class GoogleBaseResult
    {
        public IEnumerable<GooglePostalCodeModel> results { get; set; }
    }
}
