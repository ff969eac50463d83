/*
 * Service return carrying a list of customer notes, empty on construction, with a FromCoreReturn
 * that builds this typed return from a CoreReturn and language code.
 */
#region

using System.Collections.Generic;

#endregion

namespace TelleLio.Models.Models
{
    public class BICustomerNoteReturn : GenericSvcReturn<BICustomerNoteReturn>
    {
        public BICustomerNoteReturn()
        {
            Notes = new List<BICustomerNote>();
        }

        public List<BICustomerNote> Notes { get; set; }

        public static new BICustomerNoteReturn FromCoreReturn(CoreReturn pRet, string pLang)
        {
            return FromCoreReturn<BICustomerNoteReturn>(pRet, pLang);
        }
    }
}
