/*
 * Service category model with company, name, code, colour, display sequence and service type; the
 * constructor sets nothing beyond defaults.
 */
namespace TelleLio.Models.Models
{
    public class BIServiceCategory : BaseModel
    {
        public long ServiceCategoryId { get; set; }

        public long CompanyId { get; set; }

        public string ServiceCategoryName { get; set; }

        public string ServiceCategoryCode { get; set; }

        public string ServiceCategoryColor { get; set; }

        public int Sequence { get; set; }

        public long ServiceTypeId { get; set; }

        public BIServiceCategory()
        {
        }
    }
}
