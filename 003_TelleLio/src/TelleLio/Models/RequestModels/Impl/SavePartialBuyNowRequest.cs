/*
 * Holds a SessionId and a PostData string on the no-auth base model, and refuses to be signed.
 */
using TelleLio.Models.Converters;
using Newtonsoft.Json;

namespace TelleLio.Models.RequestModels.Impl
{
    public class SavePartialBuyNowRequest : BaseNoAuthRequestModel
    {
        public SavePartialBuyNowRequest() : base()
        {
        }

        public string SessionId { get; set; }
        public string PostData { get; set; }

        /// <summary>
        /// Throws NotSupportedException on every call, so no caller may sign this request.
        /// </summary>
        public override void BuildSigningString(string pApiKey)
        {
            throw new NotSupportedException();
        }
    }
}
