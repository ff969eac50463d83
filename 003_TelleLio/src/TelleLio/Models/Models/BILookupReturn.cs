/*
 * Wraps a service result holding a list of lookups, created empty by the constructor;
 * FromCoreReturn converts a CoreReturn into this type.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BILookupReturn : GenericSvcReturn<BILookupReturn>
    {
        public BILookupReturn()
        {
            Lookups = new List<BILookup>();
        }

        public List<BILookup> Lookups { get; set; }


        public static new BILookupReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BILookupReturn>(pRet, pLang);
        }
    }
}
