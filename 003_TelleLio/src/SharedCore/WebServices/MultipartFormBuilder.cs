/*
 * Builds a multipart form-data boundary string from a run of dashes followed by the current local
 * time's tick count written in hexadecimal.
 */
using System;
using SharedCore.WebServices;

namespace SharedCore.WebServices {
    public class MultipartFormBuilder {

        public static string CreateFormDataBoundary() {

            return "---------------------------" + DateTime.Now.Ticks.ToString( "x" );

        }

    }

}
