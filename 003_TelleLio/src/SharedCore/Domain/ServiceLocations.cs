/*
 * Links a service id to a location id, with equality and hashing both based on the pair of ids.
 */
using System;

namespace SharedCore.Domain
{
    public class ServiceLocations
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPService))]
        public long ServiceId { get; set; }
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPCompanyLocation))]
        public long LocationId { get; set; }

        public override bool Equals(object obj)
        {
            ServiceLocations other = obj as ServiceLocations;
            if (other == null)
            {
                return false;
            }
            return Object.Equals(ServiceId, other.ServiceId) && Object.Equals(LocationId, other.LocationId);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // unchecked lets the multiplication wrap instead of throwing under overflow
                // checking; for ServiceId 1 and LocationId 2 the result is (1 * 397) ^ 2 = 399.
                return (ServiceId.GetHashCode() * 397) ^ LocationId.GetHashCode();
            }
        }

        public ServiceLocations() { }
    }
}
