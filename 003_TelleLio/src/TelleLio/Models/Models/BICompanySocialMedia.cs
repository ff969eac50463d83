/*
 * Key and value pair of strings for one company social media entry.
 */
#region

using System;

#endregion

namespace TelleLio.Models.Models
{
    public class BICompanySocialMedia : BaseModel
    {
        public BICompanySocialMedia()
        {
        }

        public String Key { get; set; }
        public String Value { get; set; }
    }
}
