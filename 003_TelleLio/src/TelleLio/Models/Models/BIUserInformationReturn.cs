namespace TelleLio.Models.Models
{
    /// <summary>
    /// Service reply to GetUserInformation: the signed-in user's client record.
    /// </summary>
    public class BIUserInformationReturn : GenericSvcReturn<BIUserInformationReturn>
    {
        public BIUserInformation User { get; set; }
    }

    public class BIUserInformation
    {
        public long ClientId { get; set; }
    }
}
