/*
 * Links a user id to a location id through foreign-key attributes, with no primary key of its own.
 */
using System;

namespace SharedCore.Domain
{
    public class EmployeeLocations
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPUser))]        
        public long UserId { get; set; }
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPCompanyLocation))]        
        public long LocationId { get; set; }

        /// <summary>
        /// Two entries are equal only when both the user id and the location id match; null or any
        /// other type is unequal.
        /// </summary>
        public override bool Equals(object obj)
        {
            EmployeeLocations other = obj as EmployeeLocations;
            if (other == null)
            {
                return false;
            }
            return Object.Equals(UserId, other.UserId) && Object.Equals(LocationId, other.LocationId);
        }

        public EmployeeLocations() { }
    }
}
