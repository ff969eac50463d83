/*
 * Holds a form list, empty on construction, and an IncompleteCount that is stored, not computed
 * from the list.
 */
using System.Collections.Generic;

namespace TelleLio.Models.Models
{
    public class BIFormHolder : BaseModel
    {
        public BIFormHolder()
        {
            Forms = new List<BIForm>();
        }

        public List<BIForm> Forms { get; set; }

        public long IncompleteCount { get; set; }
    }
}
