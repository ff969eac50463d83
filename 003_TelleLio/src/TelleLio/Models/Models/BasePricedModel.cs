namespace TelleLio.Models.Models
{
    /// <summary>
    /// Base of the priced cart models.
    /// </summary>
    public class BasePricedModel : BaseModel
    {
    }
}
