/*
 * Adds required user name and password checks on top of the base validation, reporting every
 * failure through AddValidationError.
 */
using System;

namespace TelleLio.Models.RequestModels
{
    public abstract class CoreRequestModel : BaseRequestModel
    {
        /// <summary>
        /// Declared with new, not override, so a caller holding a BaseRequestModel reference gets
        /// only the base checks.
        /// </summary>
        public new bool Validate()
        {
            bool parentValidation = base.Validate();
            bool returnValue = parentValidation;

            if (String.IsNullOrWhiteSpace(UserName))
            {
                returnValue = false;
                this.AddValidationError("User Name is required.");
            }

            if (String.IsNullOrWhiteSpace(Password))
            {
                returnValue = false;
                this.AddValidationError("Password is required.");
            }

            return returnValue;
        }


        
    }
}
