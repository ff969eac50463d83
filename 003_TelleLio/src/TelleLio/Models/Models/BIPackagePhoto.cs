/*
 * A package photo, made up of an id and a Photo string.
 */
namespace TelleLio.Models.Models
{
    public class BIPackagePhoto : BaseModel
    {
        public BIPackagePhoto() {}

        public long Id { get; set; }
        public string Photo { get; set; }
    }
}
