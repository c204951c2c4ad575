/*
 * Checks the required password length chosen in the complexity settings dialog, accepting 1 to 30
 * inclusive.
 */
using System.ComponentModel.DataAnnotations;
using Administrator.Client;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels.Validators
{
    public class PasswordComplexityValidator
    {
        #region Methods

        /// <summary>
        /// Returns the first failing rule: 31 gives the too-long message and 0 the negative-length
        /// one.
        /// </summary>
        public static ValidationResult ValidatePasswordComplexitySettings(PasswordComplexityDialogViewModel passwordComplexitySettings)
        {
            //validate maximum length
            if (passwordComplexitySettings.PasswordRequiredLength > 30)
            {
                return new ValidationResult(ErrorResources.ReqiredPasswordLengthTooLong);
            }

            //validate mimimum length
            if (passwordComplexitySettings.PasswordRequiredLength < 1)
            {
                return new ValidationResult(ErrorResources.ReqiredPasswordLengthNegative);
            }

            return ValidationResult.Success;
        }

        #endregion
    }
}
