namespace TelleLio.Models.Models
{
    /// <summary>
    /// Plain service result with no payload beyond the shared fields.
    /// </summary>
    public class SvcReturn : GenericSvcReturn<SvcReturn>
    {
        public SvcReturn() { }
    }
}
