namespace TelleLio.Models.Models
{
    /// <summary>
    /// BIClass creates an empty instance, so special requests start disabled and
    /// RequestPhotosAllowed starts at 0.
    /// </summary>
    public class BIServiceSpecialOptions : BaseModel
    {
        #region Properties

        public long ServiceId { get; set; }
        public bool AllowSpecialRequests { get; set; }
        public long RequestPhotosAllowed { get; set; }
        public bool IsRequestPhotoRequired { get; set; }
        public string SpecialRequestsInstructions { get; set; }

        #endregion Properties

        #region Constructors

        public BIServiceSpecialOptions()
        {
        }

        #endregion Constructors
    }
}
