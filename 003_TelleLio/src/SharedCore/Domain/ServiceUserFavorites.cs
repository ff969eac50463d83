/*
 * Pairs a service id with a user id through foreign-key attributes; with no Equals override,
 * instances compare by reference.
 */
namespace SharedCore.Domain
{
    public class ServiceUserFavorites
    {
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPService))]        
        public long ServiceId { get; set; }
        [SQLiteNetExtensions.Attributes.ForeignKey(typeof(APPUser))]        
        public long UserId { get; set; }

        public ServiceUserFavorites() { }
    }
}
