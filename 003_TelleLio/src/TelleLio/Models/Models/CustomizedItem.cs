namespace TelleLio.Models.Models
{
    /// <summary>
    /// A customisable part of a booked item; CustomizedItemValue is null until the customer fills it in.
    /// </summary>
    public class CustomizedItem
    {
        public string CustomizedItemValue { get; set; }
        public bool AllowsCustomization { get; set; }
        public bool IsRequiredForPurchase { get; set; }
    }
}
