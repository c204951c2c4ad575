/*
 * Validates the user dialog in two parts, returning the message of the first failing check. On
 * creation, both password fields must be filled and equal, at most 30 characters long, and must
 * pass the server's complexity and length rules. When the login name has changed, it must not
 * match an existing login regardless of case and must contain none of the characters in
 * SolutionConfiguration.INVALID_INPUT_CHARS.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Cognex.NetworkServer.Administrator.Client.Service;
using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class UserValidator
    {
        public static ValidationResult ValidateUser(UserDialogViewModel userToValidate)
        {

            // validate user passwords
            if (userToValidate.IsUserCreation)
            {
                if (string.IsNullOrEmpty(userToValidate.Password1))
                    return new ValidationResult(ApplicationStrings.Validation_Password_Field_Required);

                if (string.IsNullOrEmpty(userToValidate.Password2))
                    return new ValidationResult(ApplicationStrings.Validation_Password_Confirm_Field_Required);

                if (!userToValidate.Password1.Equals(userToValidate.Password2))
                    return new ValidationResult(ApplicationStrings.Validation_Message_Password_No_Match);

                if (userToValidate.Password1.Length > 30)
                    return new System.ComponentModel.DataAnnotations.ValidationResult(ApplicationStrings.Validation_Password_Too_Long);

                if (userToValidate.Password1.Length < 1)
                    return new ValidationResult(ApplicationStrings.Validation_Password_Cannot_Be_Empty);

                // PasswordMeetsComplexityLevel signals failure by throwing CDSException, which
                // becomes the complexity message.
                try
                {
                    // Low and no length while the service config is not loaded, as the dialog shows.
                    ControlServicePasswords.PasswordMeetsComplexityLevel(userToValidate.Password1,
                        DataStore.ServiceConfig.Value?.PasswordRequiredComplexity ?? PasswordComplexityLevel.Low, DataStore.ServiceConfig.Value?.PasswordRequiredLength ?? 0);
                }
                catch (CDSException)
                {
					return new ValidationResult(ApplicationStrings.Validation_Password_Complexity_Error);
                }
            }

            // validate user name - ensure no conflict with existing users
            if (userToValidate.IsUserNameChanged())
            {
                // Logins are compared upper-cased, so "Admin" clashes with an existing "ADMIN".
                // The check runs only when the name changed, so an unchanged user is never matched
                // against itself.
                if (DataStore.Users.Collection.Where(u => u.Login.ToUpper().Equals(userToValidate.Login.ToUpper())).Count() > 0)
                    return new ValidationResult(ApplicationStrings.Valudation_Username_Exists);

                // Splitting on the invalid characters yields exactly one piece only when none of
                // them occur; a login holding one such character splits in two and fails.
                if (userToValidate.Login.Split(SolutionConfiguration.INVALID_INPUT_CHARS.ToCharArray()).Length != 1)
                    return new ValidationResult(string.Format(ApplicationStrings.Field_contains_invalid_characters, ApplicationStrings.User_Name_Column, SolutionConfiguration.INVALID_INPUT_CHARS));
            }

            return ValidationResult.Success;
        }
    }
}
