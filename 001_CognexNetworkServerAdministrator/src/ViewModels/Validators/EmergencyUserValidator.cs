/*
 * Checks an EmergencyUserDialogViewModel as a whole and returns the first failure found, or
 * Success. Password rules apply only to new accounts, in this order: both fields present, equal,
 * at most 30 characters, then the service's complexity and length rules. Login checks run for new
 * accounts and renames. The login must not clash, ignoring case, with any directory or emergency
 * user, and must contain none of the configured invalid characters.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.Administrator.Client.ViewModels.Dialogs;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.Validators
{
    // This validation class is to be called when the user clicks OK or Apply on the user dialog.

    public class EmergencyUserValidator
    {
        public static ValidationResult ValidateEmergencyUser(EmergencyUserDialogViewModel userToValidate)
        {
            // Editing skips all password checks; existing accounts change passwords through
            // ChangeEmergencyUserPassword instead.
            if (userToValidate.IsUserCreation)
            {
                // validate password
                if (string.IsNullOrEmpty(userToValidate.Password1))
                {
                    return new ValidationResult(ApplicationStrings.Validation_Password_Field_Required);
                }

                if (string.IsNullOrEmpty(userToValidate.Password2))
                {
                    return new ValidationResult(ApplicationStrings.Validation_Password_Confirm_Field_Required);
                }

                // Exact, case-sensitive comparison, so "Abc" and "abc" do not match.
                if (!userToValidate.Password1.Equals(userToValidate.Password2))
                {
                    return new ValidationResult(ApplicationStrings.Validation_Message_Password_No_Match);
                }

                // only check the length here
                if (userToValidate.Password1.Length > 30)
                {
                    return new ValidationResult(ApplicationStrings.Validation_Password_Too_Long);
                }

                try
                {
                    // Reports failure by throwing CDSException, which becomes a single generic
                    // complexity message. Low and no length while the service config is not loaded.
                    ControlServicePasswords.PasswordMeetsComplexityLevel(userToValidate.Password1, DataStore.ServiceConfig.Value?.PasswordRequiredComplexity ?? PasswordComplexityLevel.Low, DataStore.ServiceConfig.Value?.PasswordRequiredLength ?? 0);
                }
                catch (CDSException)
                {
                    return new ValidationResult(ApplicationStrings.Validation_Password_Complexity_Error);
                }
            }

            // IsUserNameChanged is true for every new account, so creation always reaches these
            // checks.
            if (userToValidate.IsUserNameChanged())
            {
                //validate username unique
                if (DataStore.Users.Collection.Where(u => u.Login.ToUpper().Equals(userToValidate.Login.ToUpper())).Count() > 0)
                {
                    // Compares upper-cased logins, so an emergency user cannot reuse a directory
                    // user's name in a different case.
                    return new ValidationResult(ApplicationStrings.Valudation_Username_Exists);
                }

                //validate username unique among local users
                if (DataStore.EmergencyUsers.Collection.Where(u => u.Login.ToUpper().Equals(userToValidate.Login.ToUpper())).Count() > 0)
                {
                    return new ValidationResult(ApplicationStrings.Valudation_Username_Exists);
                }

                //username can't contain invalid characters
                string[] usernameParts = userToValidate.Login.Split(SolutionConfiguration.INVALID_INPUT_CHARS.ToCharArray(), StringSplitOptions.None);
                // Splitting on every invalid character gives one part only when none occurs. A
                // login with one such character in the middle splits into two parts.
                if (usernameParts.Length != 1)
                {
                    return new ValidationResult(string.Format(ApplicationStrings.Field_contains_invalid_characters, ApplicationStrings.User_Name_Column, SolutionConfiguration.INVALID_INPUT_CHARS));
                }
            }

            return ValidationResult.Success;
        }
    }
}
