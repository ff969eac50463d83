/*
 * Response listing the services, add-ons, products, packages and classes for a cart, and each list
 * starts empty. FromCoreReturn hides the base factory and casts the generic result to this type,
 * so callers get a typed instance from a CoreReturn.
 */
using System;
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BICartProductReturn : GenericSvcReturn<BICartProductReturn>
    {
        public BICartProductReturn()
        {
            Services = new List<BIService>();
            AddOns = new List<BIAddOn>();
            Products = new List<BIProduct>();
            Packages = new List<BIPackage>();
            Classes = new List<BIClass>();
        }

        public List<BIService> Services { get; set; }

        public List<BIAddOn> AddOns { get; set; }

        public List<BIProduct> Products { get; set; }

        public List<BIPackage> Packages { get; set; }

        public List<BIClass> Classes { get; set; }

        new public static BICartProductReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BICartProductReturn)GenericSvcReturn<BICartProductReturn>.FromCoreReturn<BICartProductReturn>(pRet, pLang);
        }
    }
}
