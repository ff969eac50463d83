/*
 * Service return carrying a gender list, empty on construction; FromCoreReturn builds this typed
 * return from a CoreReturn and language code.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIGenderReturn : GenericSvcReturn<BIGenderReturn>
    {
        public BIGenderReturn()
        {
            Genders = new List<BIGender>();
        }

        public List<BIGender> Genders { get; set; }
        public static new BIGenderReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIGenderReturn>(pRet, pLang);
        }
    }
}
