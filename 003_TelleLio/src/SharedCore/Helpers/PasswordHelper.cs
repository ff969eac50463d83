/*
 * Checks a password against length, digit, uppercase and confirmation rules and returns the
 * outcome as a StatusReturn.
 */
using System;
using System.Linq;
using SharedCore.Helper;
using BookItCore.AppLocalization;

namespace SharedCore.Helpers
{
	public class PasswordHelper
	{


		public static StatusReturn ValidatePassword(string pPassword, string pConfirmPassword)
		{
			// Every check runs, and each failure overwrites Message, so the last failing rule is
			// the one reported. For example, "abc" confirmed as "abc" fails length, digit and
			// uppercase, and returns the uppercase message. pPassword must not be null.
			StatusReturn rvalue = new StatusReturn(true, "");

			if (pPassword.Length < 8)
			{
				rvalue.Success = false;
				rvalue.Message = Messages.usr_register_password_error_min;
			}

			if (!pPassword.Any(c => char.IsDigit(c)))
			{
				rvalue.Success = false;
				rvalue.Message = Messages.usr_register_password_error_digit;
			}

			if (!pPassword.Any(c => char.IsUpper(c)))
			{
				rvalue.Success = false;
				rvalue.Message = Messages.usr_register_password_error_uppercase;
			}

			if (!pPassword.Equals(pConfirmPassword))
			{
				rvalue.Success = false;
				rvalue.Message = Messages.usr_register_passwordNotMatch;
			}
			return rvalue;
		}
	}
}
