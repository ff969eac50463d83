/*
 * Service result that carries a list of appointment reviews. The list starts empty, and
 * FromCoreReturn builds the typed result through the generic base.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIAppointmentReviewReturn : GenericSvcReturn<BIAppointmentReviewReturn>
	{
        public List<BIAppointmentReview> Reviews { get; set; }

		public BIAppointmentReviewReturn()
			: base()
		{
			Reviews = new List<BIAppointmentReview>();
		}

		public new static BIAppointmentReviewReturn FromCoreReturn(CoreReturn pRet, string pLang)
		{
			return GenericSvcReturn<BIAppointmentReviewReturn>.FromCoreReturn<BIAppointmentReviewReturn>(pRet, pLang);
		}

    }
}
