/*
 * Base for models, carrying the IsPaymentEnabled flag that BIService's payment checks read.
 */
namespace TelleLio.Models.Models
{
    public class BaseModel
    {
        public bool IsPaymentEnabled { get; set; }
    }
}
