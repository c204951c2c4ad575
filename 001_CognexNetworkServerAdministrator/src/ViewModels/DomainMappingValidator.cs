/*
 * Accepts a domain mapping only if its port is 1 to 65535 and no other mapping in the loaded LDAP
 * configuration has the same domain, ignoring case. The mapping being edited is skipped by
 * reference to OriginalData, so re-saving it does not clash with itself. For example, editing
 * "corp" while another entry holds "CORP" fails.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Cognex.NetworkServer.Administrator.Client.Service;
using Administrator.Client;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.ViewModels
{
    public class DomainMappingValidator
    {
        public static ValidationResult ValidDomainMapping(DomainMappingDialogViewModel domainMappingToValidate)
        {
            if (domainMappingToValidate.Port <= 0 || domainMappingToValidate.Port > 65535)
                return new ValidationResult(ApplicationStrings.DomainMappingNotValid);

            // a mapping for the same domain, other than the one being edited, must not exist already
            if (DataStore.LDAPServerConfig.Value.RemoteAuthMappings
                    .Where(mapping => !ReferenceEquals(mapping, domainMappingToValidate.OriginalData)
                                      && mapping.Domain.ToUpper().Equals(domainMappingToValidate.EditedData.Domain.ToUpper()))
                    .Count() > 0)
                return new ValidationResult("Domain mapping already exists!");

            return ValidationResult.Success;
        }
    }
}
