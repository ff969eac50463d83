using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	/// <summary>
	/// Service result that carries a list of service consultations. The list starts empty, and
	/// FromCoreReturn returns this concrete type through the generic base.
	/// </summary>
	public class BIServiceConsultationReturn : GenericSvcReturn<BIServiceConsultationReturn>
	{
		public List<BIServiceConsultation> Consultations { get; set; }

		public BIServiceConsultationReturn()
			: base()
		{
			Consultations = new List<BIServiceConsultation>();
		}

		public new static BIServiceConsultationReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIServiceConsultationReturn>.FromCoreReturn<BIServiceConsultationReturn>(pRet, pLang);
		}

	}
}
