/*
 * Response carrying a stream and its Length. Its FromCoreReturn returns a BIAppointmentReturn
 * built by the generic factory for that type.
 */
using System;

// This class is for returning a stream back to a client.

namespace TelleLio.Models.Models
{
    public class BIStreamedAppointmentReturn : GenericSvcReturn<BIStreamedAppointmentReturn>
    {
        public BIStreamedAppointmentReturn() 
        {
        
        }

        public Int64 Length { get; set; }

        public System.IO.Stream AppointmentReturnStream { get; set; }
        
        new public static BIAppointmentReturn FromCoreReturn(CoreReturn pRet, String pLang)
        {
            return (BIAppointmentReturn)GenericSvcReturn<BIAppointmentReturn>.FromCoreReturn<BIAppointmentReturn>(pRet, pLang);
        }

    }
}
