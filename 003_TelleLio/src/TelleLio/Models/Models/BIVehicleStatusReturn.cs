/*
 * Response holding a list of VehicleStatusReturn items, empty by default. FromCoreReturn builds it
 * from a CoreReturn and casts the result to this type.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
	public class BIVehicleStatusReturn : GenericSvcReturn<BIVehicleStatusReturn>
	{
		public BIVehicleStatusReturn()
		{
			Items = new List<VehicleStatusReturn>();
        }

		public List<VehicleStatusReturn> Items { get; set; }

		new public static BIVehicleStatusReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
			return (BIVehicleStatusReturn)GenericSvcReturn<BIVehicleStatusReturn>.FromCoreReturn<BIVehicleStatusReturn>(pRet, pLang);
        }
    }
}
