namespace TelleLio.Models.Models
{
    /// <summary>
    /// A checkout button offered with a cart.
    /// </summary>
    public class BICheckoutButton
    {
    }
}
