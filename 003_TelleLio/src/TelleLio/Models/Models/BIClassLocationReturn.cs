using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Service result that carries company locations for classes. The constructor starts Locations
    /// empty, and FromCoreReturn hands back this concrete type through the generic base.
    /// </summary>
    public class BIClassLocationReturn : GenericSvcReturn<BIClassLocationReturn>
    {
        public List<BICompanyLocation> Locations { get; set; }

        public BIClassLocationReturn()
            : base()
        {
            Locations = new List<BICompanyLocation>();
        }

        public new static BIClassLocationReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return GenericSvcReturn<BIClassLocationReturn>.FromCoreReturn<BIClassLocationReturn>(pRet, pLang);
        }
    }
}
