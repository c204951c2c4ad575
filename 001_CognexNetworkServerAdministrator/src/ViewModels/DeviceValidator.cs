/*
 * Checks a device directory node before its edited name is accepted: nodes that are not device
 * groups pass at once, and a group's name must contain none of the configured invalid characters
 * and must not already be used within the data store's device directory. The checks run in that
 * order and the first failure returns its message.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Cognex.NetworkServer.Administrator.Client.Service;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class DeviceValidator
    {
        public static ValidationResult ValidateDevice(DirectoryNode deviceToValidate)
        {

            if (!deviceToValidate.IsDeviceGroup)
            {
                return ValidationResult.Success;
            }

            // Splitting on the invalid characters gives one part only when none of them occur; one
            // such character gives two parts. An empty name still gives one part, so it passes
            // this check.
            if (deviceToValidate.EditedName.Split(SolutionConfiguration.INVALID_INPUT_CHARS.ToCharArray()).Length != 1)
            {
                string fieldName = global::Administrator.Client.ApplicationStrings.Device_Group_Name;
                string invalidChars = SolutionConfiguration.INVALID_INPUT_CHARS;
                return new ValidationResult(string.Format(global::Administrator.Client.ApplicationStrings.Field_contains_invalid_characters, fieldName, invalidChars));
            }

            // ToList takes a snapshot to loop over, and only nodes that are device directories are
            // asked whether the name is already taken.
            foreach (DirectoryNode node in DataStore.DeviceDirectory.ToList())
            {
                if (node.IsDeviceDirectory && node.DeviceGroupNameAlreadyExists(deviceToValidate))
                {
                    return new ValidationResult("Device group name already exists!");
                }
            }
            

            return ValidationResult.Success;
        }
    }
}
