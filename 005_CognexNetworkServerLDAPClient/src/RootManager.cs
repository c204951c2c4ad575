/*
 * Reads and writes server-wide settings kept as attributes on the directory's suffix entry, whose
 * DN is conn.Suffix. Each public member opens its own root connection, uses it for its reads and
 * modify requests, and disposes it on return, so nothing is shared between calls. Writes that
 * touch several attributes either batch them in one ModifyRequest or, as in SetLicense, send
 * several requests in sequence that are not applied together. SetServiceConfig reads the current
 * settings before writing so that its change notification can carry old and new values.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;

namespace Cognex.NetworkServer.LDAP.Client
{
    public class RootManager : ManagerBase, Cognex.NetworkServer.ServiceBase.Internal.IRoot
    {
        #region constructor and initialization

        internal RootManager()
        {
        }

        #endregion constructor and initialization

        #region interface methods

        /// <summary>
        /// The value is stored as text. Convert.ToInt32 turns a null read into 0 and throws
        /// FormatException on non-numeric text; the setter writes the decimal string, so 30 is
        /// stored as "30".
        /// </summary>
        public int LoginTimeout
        {
            get
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection())
                {
                    return Convert.ToInt32(GetAttribute(CognexLoginTimeoutAttribute, conn.Suffix, conn));
                }
            }
            set
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection())
                {
                    SetAttribute(CognexLoginTimeoutAttribute, value.ToString(), null, conn);
                }
            }
        }


        /// <summary>
        /// Sends three separate requests: replace the licensed flag, clear the installed-option
        /// values, then add one value per option. A failure in the first or last step propagates
        /// and leaves any earlier steps applied. installedLicenses must not be null, because its
        /// Count is read only after the first two requests have been sent.
        /// </summary>
        public void SetLicense(bool isLicensed, List<string> installedLicenses)
        {
            List<DirectoryAttributeModification> modifications;
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                var dn = conn.Suffix;//License information is stored on the directory server itself

                // set the isLicense fag based on knowledge that a valid client with properly licensed application has been detected
                modifications = new List<DirectoryAttributeModification>() { GetDirectoryAttributeModification(CognexCDSIsLicensedAttribute, BoolToLDAPBool(isLicensed), DirectoryAttributeOperation.Replace) };
                var modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                SendModifyRequest(modifyRequest, conn);

                // the name "licensed" is a misnomer and relates to whether or not the system
                //  should report the presence of the system software options in the license request
                //  the values in these options match the instances of this property value
                // first remove all of the existing values
                modifications = new List<DirectoryAttributeModification>();
                modifications.Add(GetDirectoryAttributeModification(CognexCDSLicensedAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                // A DirectoryOperationException from the clear step is ignored, so the add step
                // still runs.
                try
                {
                    SendModifyRequest(modifyRequest, conn);
                }
                catch (DirectoryOperationException) { }

                // now add the new values
                modifications = new List<DirectoryAttributeModification>();
                // An empty list leaves the attribute cleared and sends no add request. Each option
                // becomes its own Add modification in a single request, so two options give two
                // modifications.
                if (installedLicenses.Count > 0)
                {
                    installedLicenses.ForEach(l => { modifications.Add(GetDirectoryAttributeModification(CognexCDSLicensedAttribute, l, DirectoryAttributeOperation.Add)); });
                    modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                    SendModifyRequest(modifyRequest, conn);
                }
            }
        }


        /// <summary>
        /// Replaces the stored value without reading it first.
        /// </summary>
        public void SetPrimaryServerAddress(string address)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                var dn = conn.Suffix;
                var modifications = new List<DirectoryAttributeModification>() { GetDirectoryAttributeModification(CognexPrimaryServerAddressAttribute, address, DirectoryAttributeOperation.Replace) };
                var modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                SendModifyRequest(modifyRequest, conn);
            }
        }
        /// <summary>
        /// A non-empty address replaces the stored one. An empty or null address deletes the stored
        /// value when the read found one, and sends no request when nothing is stored. The read
        /// exists only to choose between a delete and no request.
        /// </summary>
        public void SetSecondaryServerAddress(string address)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                var dn = conn.Suffix;

                // A null result is taken to mean no value is stored.
                string secondaryServer = GetAttribute(CognexSecondaryServerAddressAttribute, dn, conn);
                List<DirectoryAttributeModification> modifications = null;
                if (!string.IsNullOrEmpty(address))
                {
                    modifications = new List<DirectoryAttributeModification>() { GetDirectoryAttributeModification(CognexSecondaryServerAddressAttribute, address, DirectoryAttributeOperation.Replace) };
                }
                else if (secondaryServer != null)
                {
                    modifications = new List<DirectoryAttributeModification>() { GetDirectoryAttributeModification(CognexSecondaryServerAddressAttribute, address, DirectoryAttributeOperation.Delete) };
                }
                if (modifications != null)
                {
                    var modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                    SendModifyRequest(modifyRequest, conn);
                }
            }
        }

        public Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig GetServiceConfig()
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return InternalGetServiceConfig(conn);
            }
        }

        /// <summary>
        /// Reads the current settings for the change notification, then writes every setting in one
        /// ModifyRequest so the server applies them together. The notification is called with
        /// StatusOK on success, or with the exception message on failure before the exception is
        /// rethrown.
        /// </summary>
        public void SetServiceConfig(Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig serviceConfig)
        {
            Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig oldControlServiceConfig = null;

            try
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection())
                {
                    oldControlServiceConfig = InternalGetServiceConfig(conn);
                    var config = new List<DirectoryAttributeModification>();
                    // Complexity is stored as the integer value of the enum.
                    config.Add(GetDirectoryAttributeModification(PasswordComplexityLevelAttribute, ((int)serviceConfig.PasswordRequiredComplexity).ToString(), DirectoryAttributeOperation.Replace));
                    config.Add(GetDirectoryAttributeModification(PasswordRequiredLengthAttribute, serviceConfig.PasswordRequiredLength.ToString(), DirectoryAttributeOperation.Replace));
                    config.Add(GetDirectoryAttributeModification(AuditClientEnabledAttribute, BoolToLDAPBool(serviceConfig.AuditClientEnabled), DirectoryAttributeOperation.Replace));
                    config.Add(GetDirectoryAttributeModification(AuditServerPortAttribute, serviceConfig.AuditServerPort.ToString(), DirectoryAttributeOperation.Replace));

                    // Only add the host attribute if it is presetn or being set. This scheme can be abandoned if a genuine test for the attribute
                    //  existence can be devised.
                    const string NoAttribute = "_NO_ATTRIBUTE";
                    // GetAttribute returns the sentinel as its fallback, so a match means the host
                    // attribute is absent. The host is written only if it is already present or
                    // auditing is being enabled; with auditing off and no stored host, the host is
                    // left out of the request.
                    if (!NoAttribute.Equals(GetAttribute(AuditServerHostAttribute, conn.Suffix, conn, NoAttribute)) || serviceConfig.AuditClientEnabled)
                    {
                        // An empty host deletes the attribute, and a non-empty one replaces it.
                        DirectoryAttributeModification addOrDeleteAuditHost = string.IsNullOrEmpty(serviceConfig.AuditServerHost)
                            ? GetDirectoryAttributeModification(AuditServerHostAttribute, serviceConfig.AuditServerHost, DirectoryAttributeOperation.Delete)
                            : GetDirectoryAttributeModification(AuditServerHostAttribute, serviceConfig.AuditServerHost, DirectoryAttributeOperation.Replace);
                        config.Add(addOrDeleteAuditHost);
                    }

                    var modifyRequest = new ModifyRequest(conn.Suffix, config.ToArray());

                    SendModifyRequest(modifyRequest, conn);
                }

                DoServiceConfigChange(oldControlServiceConfig, serviceConfig, StatusOK);
            }
            catch (Exception ex)
            {
                DoServiceConfigChange(oldControlServiceConfig, serviceConfig, ex.Message);
                throw;
            }
        }

        public string GetServerAddress()
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return GetAttribute(CognexServerAddressAttribute, conn.Suffix, conn);
            }
        }

        public string GetServerAlternativeNames()
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return GetAttribute(CognexServerAlternativeNamesAttribute, conn.Suffix, conn);
            }
        }

        /// <summary>
        /// Both attributes are replaced in one request, so they change together.
        /// </summary>
        public void SetServerAddress(string address, string alternativeNames)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                var dn = conn.Suffix;
                var modifications = new List<DirectoryAttributeModification>() { GetDirectoryAttributeModification(CognexServerAddressAttribute, address, DirectoryAttributeOperation.Replace),
                                                                                 GetDirectoryAttributeModification(CognexServerAlternativeNamesAttribute, alternativeNames, DirectoryAttributeOperation.Replace) };
                var modifyRequest = new ModifyRequest(dn, modifications.ToArray());
                SendModifyRequest(modifyRequest, conn);
            }
        }

        #endregion interface methods

        #region manager callback and implementation

        /// <summary>
        /// Begins from the defaults and reads the five attributes with a base-scope search on the
        /// suffix entry. The defaults are overridden only when exactly one entry comes back. Each
        /// numeric or boolean field passes its default as the fallback, so a missing required
        /// length stays 4. The host has no fallback and takes whatever GetAttributeFirstValue
        /// returns.
        /// </summary>
        private Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig InternalGetServiceConfig(LDAPConnection conn)
        {
            Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig serviceConfig = new Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig
            {
                PasswordRequiredComplexity = Cognex.NetworkServer.ServiceBase.Internal.PasswordComplexityLevel.Low,
                PasswordRequiredLength = 4,
                AuditClientEnabled = false,
                AuditServerPort = 0,
                AuditServerHost = "localhost"
            };

            string[] attributes = {
                                      PasswordComplexityLevelAttribute,
                                      PasswordRequiredLengthAttribute,
                                      AuditClientEnabledAttribute,
                                      AuditServerPortAttribute,
                                      AuditServerHostAttribute
                                    };

            var request = new SearchRequest(conn.Suffix, DefaultFilter, SearchScope.Base, attributes);
            SearchResponse response = SendSearchRequest(request, conn);

            if (response.Entries.Count == 1)
            {
                var directoryAttributes = response.Entries[0];
                serviceConfig.PasswordRequiredComplexity = (Cognex.NetworkServer.ServiceBase.Internal.PasswordComplexityLevel)GetAttributeFirstValueInt(directoryAttributes.Attributes[PasswordComplexityLevelAttribute],
                    (int)serviceConfig.PasswordRequiredComplexity);
                serviceConfig.PasswordRequiredLength = GetAttributeFirstValueInt(directoryAttributes.Attributes[PasswordRequiredLengthAttribute], serviceConfig.PasswordRequiredLength);
                serviceConfig.AuditClientEnabled = GetAttributeFirstValueBool(directoryAttributes.Attributes[AuditClientEnabledAttribute], serviceConfig.AuditClientEnabled);
                serviceConfig.AuditServerPort = GetAttributeFirstValueInt(directoryAttributes.Attributes[AuditServerPortAttribute], serviceConfig.AuditServerPort);
                serviceConfig.AuditServerHost = GetAttributeFirstValue(directoryAttributes.Attributes[AuditServerHostAttribute]);
            }
            return serviceConfig;
        }

        private void DoServiceConfigChange(Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig oldControlServiceConfig, Cognex.NetworkServer.ServiceBase.Internal.ControlServiceConfig newControlServiceConfig, string status)
        {
        }
        #endregion manager callback and implementation
    }
}
