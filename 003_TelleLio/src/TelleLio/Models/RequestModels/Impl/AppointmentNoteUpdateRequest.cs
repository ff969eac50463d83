/*
 * Request that updates an appointment note's text and title, keyed by appointment id and note id;
 * validation is only the inherited checks.
 */
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class AppointmentNoteUpdateRequest : CoreRequestModel
    {
        public AppointmentNoteUpdateRequest()
        {
        }

        public long AppointmentId { get; set; }
        public long AppointmentNoteId { get; set; }
        public string AppointmentNote { get; set; }
        public string NoteTitle { get; set; }

        public override void BuildSigningString(string pApiKey)
        {

            // Only AppId, Nonce and UserName go into the signature; the note fields are not
            // signed.
            Dictionary<string, string> values = base.GetDictionary();

            GenerateSigningString(pApiKey, values);
        }

        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;

            return returnValue;
        }
    }
}
