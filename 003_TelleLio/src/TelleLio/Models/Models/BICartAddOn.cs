namespace TelleLio.Models.Models
{
    /// <summary>
    /// An add-on on a cart item.
    /// </summary>
    public class BICartAddOn
    {
    }
}
