/*
 * Validates the edits in a user level dialog with three checks in order, returning the first
 * failure: a case-insensitive duplicate name, a negative login timeout, then invalid characters in
 * the name.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Administrator.Client;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class UserLevelValidator
    {
        public static ValidationResult ValidateUserLevel(UserLevelDialogViewModel userLevelToValidate)
        {
            // Runs only when the name has changed, and skips the level being edited by reference;
            // e.g. "operator" matches an existing "Operator" because both uppercase to "OPERATOR".
            if (userLevelToValidate.IsUserLevelNameChanged() &&
                 DataStore.UserLevels.Collection.Where(
                     u => u != userLevelToValidate.OriginalData && u.Name.ToUpper().Equals(userLevelToValidate.EditedData.Name.ToUpper())).Count() > 0)
            {
                return new ValidationResult(ApplicationStrings.UserLevel_Name_Exists_Warning);
            }

            // Zero is accepted; only values below zero fail.
            if (userLevelToValidate.LoginTimeout < 0)
            {
                return new ValidationResult(ApplicationStrings.NoNegativeNumber_Warning);
            }

            // Same split test as for device groups: more than one part means at least one invalid
            // character is in the name.
            if (userLevelToValidate.UserLevelName.Split(SolutionConfiguration.INVALID_INPUT_CHARS.ToCharArray()).Length != 1)
            {
                string fieldName = ApplicationStrings.User_Level_Name;
                string invalidChars = SolutionConfiguration.INVALID_INPUT_CHARS;
                return new ValidationResult(string.Format(ApplicationStrings.Field_contains_invalid_characters, fieldName, invalidChars));
            }

            return ValidationResult.Success;
        }
    }
}
