#region

using System;

#endregion

namespace TelleLio.Models.Models
{
    /// <summary>
    /// Integration item to be used to associate any entity onto another platform.
    /// For example, a BIPackage to a Square Product object
    /// </summary>
    public class BIIntegrationItem : BaseModel
    {
        public BIIntegrationItem()
        {
        }

        /// <summary>
        /// ObjectId together with ObjectType identifies the local entity.
        /// </summary>
        public long ObjectId { get; set; }

        public string ObjectType { get; set; }

        /// <summary>
        /// The integration data appears both as a raw string and as an untyped object.
        /// </summary>
        public string IntegrationDataStr { get; set; }

        public Object IntegrationData { get; set; }
    }
}
