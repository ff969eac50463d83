/*
 * Data holder for one allergy entry: its id, description and the date it was added.
 */
using System;

namespace TelleLio.Models.Models
{
    public class BIAllergy : BaseModel
    {
        public BIAllergy()
        {
        }

        public long AllergyId { get; set; }
        public string AllergyDesc { get; set; }
        public DateTime AddedOn { get; set; }
    }
}
