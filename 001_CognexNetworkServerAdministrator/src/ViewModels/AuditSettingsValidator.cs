/*
 * Checks the audit values only while auditing is enabled; then it requires a non-empty host and a
 * port from 1 to 65535, with the host checked first. For example, enabled with a host and port 0
 * fails on the port, while disabled always passes.
 */
using System.ComponentModel.DataAnnotations;
using Administrator.Client;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class AuditSettingsValidator
    {
        public static ValidationResult ValidateAuditSettings(AuditSettingsDialogViewModel auditSettings)
        {
            if (!auditSettings.Enabled)
                return ValidationResult.Success;

            if (string.IsNullOrEmpty(auditSettings.Host))
                return new ValidationResult(ErrorResources.Host_Name_Required);

            if (auditSettings.Port <= 0 || auditSettings.Port > 65535)
                return new ValidationResult(ErrorResources.Port_Number_Required);

            return ValidationResult.Success;
        }
    }
}
