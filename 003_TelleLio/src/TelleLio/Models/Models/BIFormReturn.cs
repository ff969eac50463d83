/*
 * Service return carrying one form and a list of answer images, empty on construction;
 * FromCoreReturn builds this typed return from a CoreReturn and language code.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIFormReturn : GenericSvcReturn<BIFormReturn>
    {
        public BIFormReturn()
        {
            Images = new List<BIFormAnswerImage>();
        }

        public BIForm Form { get; set; }
        public List<BIFormAnswerImage> Images { get; set; }

        public static new BIFormReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BIFormReturn>(pRet, pLang);
        }
    }
}
