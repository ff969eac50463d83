/*
 * Carries a UserId and a list of notification settings; signing and validation defer to
 * GetDictionary, GenerateSigningString and the base Validate.
 */
using TelleLio.Models.Models;
using System;
using System.Collections.Generic;

namespace TelleLio.Models.RequestModels.Impl
{
    public class UpdateNotificationsRequest : CoreRequestModel
    {

        public UpdateNotificationsRequest() : base()
        {
        }
        /// <summary>
        /// Not created in the constructor, so it stays null unless assigned.
        /// </summary>
        public List<BIUserNotificationSetting> Settings { get; set; }

        public long UserId { get; set; }

        public override void BuildSigningString(string pApiKey)
        {
            Dictionary<String, String> tAttributes = GetDictionary();
            GenerateSigningString(pApiKey, tAttributes);
        }

        public bool Validate()
        {
            return base.Validate();
        }
    }

}
