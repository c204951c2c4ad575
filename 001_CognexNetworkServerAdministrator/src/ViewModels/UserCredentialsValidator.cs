using System.ComponentModel.DataAnnotations;
using Cognex.NetworkServer.Administrator.Client.Service;
using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class UserCredentialsValidator
    {
        /// <summary>
        /// Password1 must be 1..30 characters long, match Password2, and then pass the
        /// server-configured complexity and length rules (Low and no length while they are not
        /// loaded). Password1 must not be null.
        /// </summary>
        public static ValidationResult ValidateUserCredentials(ChangePasswordDialogViewModel userCredentialsToValidate)
        {
            if (userCredentialsToValidate.Password1.Length > 30)
                return new ValidationResult(ApplicationStrings.Validation_Password_Too_Long);

            if (userCredentialsToValidate.Password1.Length < 1)
                return new ValidationResult(ApplicationStrings.Validation_Password_Cannot_Be_Empty);


            if (!userCredentialsToValidate.Password1.Equals(userCredentialsToValidate.Password2))
                return new ValidationResult(ApplicationStrings.Validation_Message_Password_No_Match);

            try
            {
                // A CDSException thrown here means the complexity rules failed.
                // Without a loaded service config the dialog shows "Low" and no length, and so
                // checks those; the server applies its own rules when the password is set.
                ControlServicePasswords.PasswordMeetsComplexityLevel(userCredentialsToValidate.Password1,
                    DataStore.ServiceConfig.Value?.PasswordRequiredComplexity ?? PasswordComplexityLevel.Low, DataStore.ServiceConfig.Value?.PasswordRequiredLength ?? 0);
            }
            catch(CDSException)
            {
				return new ValidationResult(ApplicationStrings.Validation_Password_Complexity_Error);
            }
            return ValidationResult.Success;
        }

    }
}
