/*
 * Service photo model holding one Photo string.
 */
namespace TelleLio.Models.Models
{
    public class BIServicePhoto : BaseModel
    {
        public string Photo { get; set; }

        public BIServicePhoto()
        {
        }
    }
}
