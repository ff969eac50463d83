/*
 * Wraps a service result holding a list of galleries, created empty by the constructor;
 * FromCoreReturn converts a CoreReturn into this type.
 */
namespace TelleLio.Models.Models
{
using System;
using System.Collections.Generic;

    public class BIGalleryReturn : GenericSvcReturn<BIGalleryReturn>
    {
        public BIGalleryReturn()
        {
            Galleries = new List<BIGallery>();
        }

        public List<BIGallery> Galleries { get; set; }


        public static new BIGalleryReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return FromCoreReturn<BIGalleryReturn>(pRet, pLang);
        }
    }
}
