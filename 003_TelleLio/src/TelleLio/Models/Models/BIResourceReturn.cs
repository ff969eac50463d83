/*
 * Wraps a service result holding a list of resources, created empty by the constructor;
 * FromCoreReturn converts a CoreReturn into this type.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIResourceReturn : GenericSvcReturn<BIResourceReturn>
    {
        public BIResourceReturn()
        {
            Resources = new List<BIResource>();
        }

        public List<BIResource> Resources { get; set; }


        public static new BIResourceReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BIResourceReturn>(pRet, pLang);
        }
    }
}
