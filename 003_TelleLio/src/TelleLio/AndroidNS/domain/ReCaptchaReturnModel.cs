/*
 * Property names match the JSON fields of a reCAPTCHA verification response.
 */
namespace TelleLio.AndroidNS.domain
{
    public class ReCaptchaReturnModel
    {
        #region Properties
        public bool success { get; set; }
        public string challenge_ts { get; set; }
        public string hostname { get; set; }
        #endregion
    }
}
