#region

using System;

#endregion

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Named user preference with a stored value and a separate display value.
    /// </summary>
    public class BIUserPreference : BaseModel
    {
        public BIUserPreference()
        {
        }

        /// <summary>
        /// User preference name.
        /// </summary>
        public String Name { get; set; }

        /// <summary>
        /// User preference value.
        /// </summary>
        public String Value { get; set; }

        public String DisplayValue { get; set; }
    }
}
