namespace TelleLio.Models.Models
{
    /// <summary>
    /// Assignment of a loyalty discount.
    /// </summary>
    public class BILoyaltyDiscountAssignment
    {
    }
}
