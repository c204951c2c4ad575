/*
 * Abstract base for directory managers that read and change entries in an LDAP tree through an
 * LDAPConnection, whose Connection sends requests and whose Suffix is the base DN under which
 * every directory container sits. Derived classes build System.DirectoryServices.Protocols
 * requests, send them through the Send* helpers, which turn a non-success result into an
 * exception, and read values back with the GetAttribute* helpers. Every instance shares one static
 * table of per-directory change counters: writers bump a counter after changing a directory, and
 * readers can compare counter values to notice that something changed. The static constructor
 * seeds the counters and runs one initialisation call before any member of the type is first used.
 */
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using System.Linq;

namespace Cognex.NetworkServer.LDAP.Client
{
    public abstract class ManagerBase
    {
        /// <summary>
        /// Relative names of the directory containers. Each is joined to conn.Suffix with a comma
        /// to form a full DN, and each also serves as a key into the change-counter table.
        /// </summary>
        protected const string DevicesOU = "ou=DeviceDirectory";
        protected const string PrivilegesOU = "ou=PrivilegeDirectory";
        protected const string ProductsOU = "ou=ProductDirectory";
        protected const string SecurityOU = "ou=SecurityDirectory";
        protected const string UserLevelsOU = "ou=UserLevelDirectory";
        protected const string UsersOU = "ou=UserDirectory";
        protected const string LocalUsersOU = "ou=LocalUserDirectory";
        /// <summary>
        /// Unlike the other names this has no "ou=" prefix, so it is only a counter key and is not
        /// joined to the suffix in this class.
        /// </summary>
        protected const string DeviceGroupsOU = "DeviceGroups";

        protected const string ObjectClass = "objectclass";

        protected const string TopClass = "top";
        protected const string CognexProductClass = "cognexProduct";
        protected const string CognexPrivilegeClass = "cognexPrivilege";
        protected const string CognexUserClass = "cognexUser";
        protected const string CognexLocalUserClass = "cognexLocalUser";
        protected const string CognexPermissionClass = "cognexPermission";
        protected const string CognexProductReleaseClass = "cognexProductRelease";
        protected const string CognexUserLevelClass = "cognexUserLevel";
        protected const string CognexDeviceClass = "cognexDevice";
        protected const string CognexDeviceGroupClass = "cognexDeviceGroup";
        protected const string CognexDeviceCertficate= "cognexDeviceCertficate";

        protected const string CognexUIDAttribute = "cognexUID";
        protected const string CognexLoginTimeoutAttribute = "cognexLoginTimeout";
        protected const string PhysicalAddressAttribute = "cognexPhysicalAddress";
        protected const string ProductTypeAttribute = "cognexProductType";
        protected const string PrivilegeFlagsAttribute = "cognexPrivilegeFlags";
        protected const string PrivilegeNameAttribute = "cognexPrivilegeName";
        protected const string PrivilegeDescAttribute = "cognexPrivilegeDesc";
        protected const string ProductVersionAttribute = "cognexProductVersion";
        protected const string SupportedFeatureAttribute = "cognexSupportedFeature";
        protected const string ProductImageAttribute = "cognexProductTypeImage";
        protected const string ProductDateAttribute = "cognexProductDate";
        protected const string CognexCDSIsLicensedAttribute = "cognexLicensed";
        protected const string CognexCDSLicensedAttribute = "cognexInstalledLicenses";
        protected const string CognexPrimaryServerAddressAttribute = "cognexPrimaryServerAddress";
        protected const string CognexServerAddressAttribute = "cognexServerName";
        protected const string CognexServerAlternativeNamesAttribute = "cognexServerAlternativeNames";
        protected const string CognexSecondaryServerAddressAttribute = "cognexSecondaryServerAddress";
        protected const string PrivilegePathVisibleAttribute = "cognexPrivilegePathVisible";
        protected const string PrivilegePathModifyAttribute = "cognexPrivilegePathModify";
        protected const string UserLoginAttribute = "cn";
        protected const string UserSurnameAttribute = "sn";
        protected const string UserGivenNameAttribute = "givenName";
        protected const string UserPasswordAttribute = "userPassword";
        protected const string RequirePasswordResetAttribute = "cognexRequirePasswordReset";
        protected const string PermissionUserLevelRefAttribute = "cognexPermissionUserLevelRef";
        protected const string PermissionEntityRefAttribute = "cognexPermissionEntityRef";
        protected const string RemoteAuthUserAttribute = "cognexRemoteAuthUser";
        protected const string RemoteAuthDomainAttribute = "cognexRemoteAuthDomain";
        protected const string LocalUserPasswordAttribute = "cognexLocalUserPassword";
        protected const string PwdChangedTimeAttribute = "pwdChangedTime";
        protected const string PwdAccountLockedTimeAttribute = "pwdAccountLockedTime";
        protected const string PwdExpirationWarnedAttribute = "pwdExpirationWarned";
        protected const string PwdFailureTimeAttribute = "pwdFailureTime";
        protected const string PwdGraceUseTimeAttribute = "pwdGraceUseTime";
        protected const string PwdResetAttribute = "pwdReset";
        protected const string PasswordComplexityLevelAttribute = "cognexPasswordComplexityLevel";
        protected const string PasswordRequiredLengthAttribute = "cognexPasswordRequiredLength";
        protected const string AuditClientEnabledAttribute = "cognexAuditClientEnabled";
        protected const string AuditServerPortAttribute = "cognexAuditServerPort";
        protected const string AuditServerHostAttribute = "cognexAuditServerHost";
        protected const string CognexDevicePublicCertificate = "cognexDevicePublicCertificate";
        protected const string CognexDevicePrivateCertificate = "cognexDevicePrivateCertificate";
        protected const string CognexIpAddress = "cognexIpAddress";
        protected const string CognexCAThumbprint = "cognexCAThumbprint";

        protected const string DefaultFilter = "objectclass=*";
        protected const string SupportedFeaturePermissions = "Permissions";

        /// <summary>
        /// Four-digit year, then month, day, hour, minute and second, followed by a literal Z
        /// marking UTC.
        /// </summary>
        protected const string GeneralizedTimeFormat = "yyyyMMddHHmmss'Z'";

        /// <summary>
        /// "*" asks the server to return all user attributes of each matched entry.
        /// </summary>
        protected readonly string[] AllAttributes = new string[] { "*" };
        protected readonly string[] NoAttributes = new string[] { "" };
        protected const string StatusOK = "OK";

        public const string Company = "Cognex";
        public const string Product = "Cognex Network Server";
        public const string CertDir = "ssl";

        /// <summary>
        /// Maps each directory name to a counter that only ever goes up. The static constructor
        /// pre-creates one key per directory, and reading a name that was never added throws
        /// KeyNotFoundException.
        /// </summary>
        protected static Dictionary<string, long> _directoryLastChanges;
        static ManagerBase()
        {
            _directoryLastChanges = new Dictionary<string, long>();
            _directoryLastChanges.Add(DevicesOU, 0);
            _directoryLastChanges.Add(PrivilegesOU, 0);
            _directoryLastChanges.Add(ProductsOU, 0);
            _directoryLastChanges.Add(SecurityOU, 0);
            _directoryLastChanges.Add(UserLevelsOU, 0);
            _directoryLastChanges.Add(UsersOU, 0);
            _directoryLastChanges.Add(LocalUsersOU, 0);
            _directoryLastChanges.Add(DeviceGroupsOU, 0);
            Cognex.NetworkServer.Manager.CertificateDataCtrl.Init();
        }

        public static string RootFolder
        {
            get
            {
                // Builds a path of the form <common application data>\<Company>\<Product>; the
                // value is recomputed on every read and is not cached.
                string commonStandardDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                string dirpath = Path.Combine(commonStandardDir, Company);
                return Path.Combine(dirpath, Product);
            }
        }

        public static string CertFolder
        {
            get
            {
                // The ssl subfolder under RootFolder.
                return Path.Combine(RootFolder, CertDir);
            }
        }

        protected AddResponse SendAddRequest(AddRequest addRequest, LDAPConnection conn)
        {
            // Throws a plain Exception rather than CDSException when the result is not Success, so
            // callers catching only CDSException will not see add failures.
            AddResponse response = (AddResponse)conn.Connection.SendRequest(addRequest);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new Exception(response.ErrorMessage);
            }

            return response;
        }

        /// <summary>
        /// Deletes an entry and falls back step by step when the server refuses: first a plain
        /// delete, then the same request with a tree-delete control, and finally a manual delete of
        /// the whole subtree, deepest entries first. The returned response is the one from the last
        /// delete that was sent.
        /// </summary>
        protected DeleteResponse SendDeleteRequest(DeleteRequest deleteRequest, LDAPConnection conn)
        {
            DeleteResponse response = null;

            try
            {
                response = (DeleteResponse)conn.Connection.SendRequest(deleteRequest);
            }
            catch (Exception)
            {
                try
                {
                    // Have to add tree delete control to delete tree in old OpenLDAP
                    deleteRequest.Controls.Add(new TreeDeleteControl());
                    response = (DeleteResponse)conn.Connection.SendRequest(deleteRequest);
                }
                catch (Exception)
                {
                    // If tree control didn't work delete sub-nodes one by one
                    SearchRequest rootSearchRequest = new SearchRequest(deleteRequest.DistinguishedName, DefaultFilter, SearchScope.Subtree);
                    var rootSearchResponse = (SearchResponse)conn.Connection.SendRequest(rootSearchRequest);

                    if (rootSearchResponse == null)
                        throw new CDSException((int)ErrorCode.CvsDatabaseNullEntry);

                    // A child DN is its RDN plus a comma plus the parent DN, so it is always
                    // longer than its parent's. Sorting by descending length therefore deletes
                    // leaves before their parents; for example "cn=a,ou=X,dc=s" goes before
                    // "ou=X,dc=s". The subtree search also returns the base entry itself, and
                    // being shortest it is deleted last.
                    foreach (SearchResultEntry entry in rootSearchResponse.Entries.Cast<SearchResultEntry>().OrderByDescending(y => y.DistinguishedName.Length))
                    {
                        response = (DeleteResponse)conn.Connection.SendRequest(new DeleteRequest(entry.DistinguishedName));
                    }
                }
            }

            // Only the result of the final delete is checked here; failures in earlier steps
            // surface as exceptions thrown by SendRequest.
            if (response.ResultCode != ResultCode.Success)
            {
                throw new CDSException(response.ErrorMessage);
            }

            return response;
        }

        protected ModifyResponse SendModifyRequest(ModifyRequest modifyRequest, LDAPConnection conn)
        {
            ModifyResponse response = (ModifyResponse)conn.Connection.SendRequest(modifyRequest);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new CDSException(response.ErrorMessage);
            }

            return response;
        }

        protected ModifyDNResponse SendModifyDNRequest(ModifyDNRequest modifyDNRequest, LDAPConnection conn)
        {
            ModifyDNResponse response = (ModifyDNResponse)conn.Connection.SendRequest(modifyDNRequest);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new CDSException(response.ErrorMessage);
            }

            return response;
        }

        protected SearchResponse SendSearchRequest(SearchRequest searchRequest, LDAPConnection conn)
        {
            SearchResponse response = (SearchResponse)conn.Connection.SendRequest(searchRequest);
            if (response.ResultCode != ResultCode.Success)
            {
                throw new CDSException(response.ErrorMessage);
            }

            return response;
        }

        /// <summary>
        /// Removes the entry in the database pointed by dn, as well as permission entries related to the entry with the given CognexUID.
        /// </summary>
        protected void DeleteEntryAndRelatedPermissions(string entryDN, string entryCognexUID, LDAPConnection conn)
        {
            // The entry itself is removed first, and any failure throws before any permission
            // entry is touched.
            SendDeleteRequest(new DeleteRequest(entryDN), conn);

            // The escaped UID fills placeholder {4} twice, so a permission matches whether it
            // references the entry as an entity or as a user level. For UID "ab(c" the filter is
            // (&(objectclass=cognexPermission)(|(cognexPermissionEntityRef=ab\28c)(cognexPermissionUserLevelRef=ab\28c))).
            string filter = string.Format("(&({0}={1})(|({2}={4})({3}={4})))",
                ObjectClass, CognexPermissionClass, PermissionEntityRefAttribute, PermissionUserLevelRefAttribute, EscapeFilterValue(entryCognexUID));

            // The search runs as a subtree search, so permission entries nested under individual
            // users are found. The literal container name has the same value as UsersOU.
            SearchRequest searchRequestUser = new SearchRequest("ou=UserDirectory" + "," + conn.Suffix, filter, SearchScope.Subtree, NoAttributes);
            SearchResponse searchResponseUser = SendSearchRequest(searchRequestUser, conn);
            foreach (SearchResultEntry entry in searchResponseUser.Entries)
            {
                DeleteRequest deleteRequest = new DeleteRequest(entry.DistinguishedName);
                SendDeleteRequest(deleteRequest, conn);
            }

            // The counter is bumped only when something was actually deleted, so readers do not
            // see a change when none happened. This method bumps only the two user directory
            // counters and never the counter of the deleted entry's own directory.
            if (searchResponseUser.Entries.Count > 0)
            {
                SetLastChangeForDirectory(UsersOU);
            }

            // Permissions are searched for a second time under the local user container, using the
            // same filter.
            SearchRequest searchRequestLocal = new SearchRequest("ou=LocalUserDirectory" + "," + conn.Suffix, filter, SearchScope.Subtree, NoAttributes);
            SearchResponse searchResponseLocal = SendSearchRequest(searchRequestLocal, conn);
            foreach (SearchResultEntry entry in searchResponseLocal.Entries)
            {
                DeleteRequest deleteRequest = new DeleteRequest(entry.DistinguishedName);
                SendDeleteRequest(deleteRequest, conn);
            }

            if (searchResponseLocal.Entries.Count > 0)
            {
                SetLastChangeForDirectory(LocalUsersOU);
            }
        }

        protected List<string> GetUserLogins(LDAPConnection conn)
        {
            return GetLoginsFromDirectory(UsersOU, conn);
        }

        protected List<string> GetLocalUserLogins(LDAPConnection conn)
        {
            return GetLoginsFromDirectory(LocalUsersOU, conn);
        }

        /// <summary>
        /// Lists the cn value of each direct child of the given container. OneLevel scope skips the
        /// container itself and anything nested deeper, and the cn=* filter ensures each returned
        /// entry has a login value to read.
        /// </summary>
        private List<string> GetLoginsFromDirectory(string directoryOU, LDAPConnection conn)
        {
            string filter = "cn=*";
            string[] attributes = new string[] { UserLoginAttribute };
            SearchRequest searchRequest = new SearchRequest(directoryOU + "," + conn.Suffix, filter, SearchScope.OneLevel, attributes);

            List<string> userLogins = new List<string>();
            foreach (SearchResultEntry entry in SendSearchRequest(searchRequest, conn).Entries)
            {
                userLogins.Add(GetAttributeFirstValue(entry.Attributes[UserLoginAttribute]));
            }

            return userLogins;
        }

        /// <summary>
        /// Returns null when the attribute is missing or has no values; otherwise it converts the
        /// first value with ToString.
        /// </summary>
        protected string GetAttributeFirstValue(DirectoryAttribute attribute)
        {
            string attributeFirstValue = null;
            if ((attribute != null) && (attribute.Count > 0))
            {
                attributeFirstValue = attribute[0].ToString();
            }
            return attributeFirstValue;
        }

        protected int GetAttributeFirstValueInt(DirectoryAttribute attribute, int defaultValue = 0)
        {
            int result;
            // TryParse fails on null and on non-numeric text. A value of "42" gives 42, while a
            // missing value or "abc" gives defaultValue.
            if (Int32.TryParse(GetAttributeFirstValue(attribute), out result))
                return result;

            return defaultValue;
        }

        protected bool GetAttributeFirstValueBool(DirectoryAttribute attribute, bool defaultValue = false)
        {
            bool result;
            // bool.TryParse ignores case, so the "TRUE" and "FALSE" strings written by
            // BoolToLDAPBool read back correctly. Anything else, including null, gives
            // defaultValue.
            if (bool.TryParse(GetAttributeFirstValue(attribute), out result))
                return result;

            return defaultValue;
        }

        protected byte[] GetAttributeFirstValueByteArray(DirectoryAttribute attribute)
        {
            byte[] attributeFirstValue = null;
            if ((attribute != null) && (attribute.Count > 0))
            {
                // A direct cast: a first value that the library returned as a string throws
                // InvalidCastException.
                attributeFirstValue = (byte[])attribute[0];
            }
            return attributeFirstValue;
        }

        /// <summary>
        /// Returns null, not an empty list, when the attribute is absent or empty, so callers must
        /// check for null before iterating.
        /// </summary>
        protected List<string> GetAttributeValues(DirectoryAttribute attribute)
        {
            List<string> stringValues = null;
            if ((attribute != null) && (attribute.Count > 0))
            {
                stringValues = new List<string>();
                for (int i = 0; i < attribute.Count; ++i)
                {
                    stringValues.Add(attribute[i].ToString());
                }
            }

            return stringValues;
        }

        protected DirectoryAttributeModification GetDirectoryAttributeModification(string name, string value, DirectoryAttributeOperation operation = DirectoryAttributeOperation.Replace)
        {
            DirectoryAttributeModification m = new DirectoryAttributeModification();
            m.Operation = operation;
            m.Name = name;
            // With Delete and no values attached, the modification removes the whole attribute, so
            // the value argument is ignored.
            if (operation != DirectoryAttributeOperation.Delete)
            {
                m.Add(value);
            }

            return m;
        }

        protected DirectoryAttributeModification GetDirectoryAttributeModification(string name, string[] values, DirectoryAttributeOperation operation = DirectoryAttributeOperation.Replace)
        {
            DirectoryAttributeModification m = new DirectoryAttributeModification();
            m.Operation = operation;
            m.Name = name;
            if (operation != DirectoryAttributeOperation.Delete)
            {
                m.AddRange(values);
            }

            return m;
        }

        protected DirectoryAttributeModification GetDirectoryAttributeModification(string name, byte[] value, DirectoryAttributeOperation operation = DirectoryAttributeOperation.Replace)
        {
            DirectoryAttributeModification m = new DirectoryAttributeModification();
            m.Operation = operation;
            m.Name = name;
            if (operation != DirectoryAttributeOperation.Delete)
            {
                m.Add(value);
            }

            return m;
        }

        /// <summary>
        /// Reads one attribute of the single entry at dn, using Base scope with a match-all filter.
        /// An entry that exists but lacks the attribute yields defaultValue. A dn that does not
        /// exist makes SendRequest throw instead; CheckObjectExistsByDN handles that case.
        /// </summary>
        protected string GetAttribute(string attributeName, string dn, LDAPConnection conn, string defaultValue = null)
        {
            var attributes = new string[] { attributeName };
            SearchRequest searchRequest = new SearchRequest(dn, DefaultFilter, SearchScope.Base, attributes);

            var response = SendSearchRequest(searchRequest, conn);
            if (response.Entries.Count == 0)
                return defaultValue;

            if (response.Entries[0].Attributes.Count == 0)
                return defaultValue;

            return GetAttributeFirstValue(response.Entries[0].Attributes[attributeName]);
        }

        protected void SetAttribute(string attributeName, string value, string sectionRDN, LDAPConnection conn)
        {
            // A null sectionRDN targets the suffix entry itself. Otherwise "ou=SecurityDirectory"
            // with suffix "dc=x" gives "ou=SecurityDirectory,dc=x".
            string dn = (sectionRDN == null) ? conn.Suffix : sectionRDN + "," + conn.Suffix;
            var modifications = new DirectoryAttributeModification[]
            {
                GetDirectoryAttributeModification(attributeName, value, DirectoryAttributeOperation.Replace)
            };

            ModifyRequest modifyRequest = new ModifyRequest(dn, modifications);
            SendModifyRequest(modifyRequest, conn);
        }

        protected string GetRDN(string dn)
        {
            // Splitting with a count of 2 breaks only at the first comma, so
            // "cn=bob,ou=UserDirectory,dc=x" gives "cn=bob" here and "ou=UserDirectory,dc=x" from
            // GetParentDN.
            return dn.Split(",".ToCharArray(), 2)[0];
        }

        protected string GetParentDN(string dn)
        {
            // Requires the dn to contain at least one comma; a single-RDN dn has no element [1]
            // and throws IndexOutOfRangeException.
            return dn.Split(",".ToCharArray(), 2)[1];
        }
        /// <summary>
        /// Produces the uppercase TRUE and FALSE spelling used for LDAP boolean values.
        /// </summary>
        protected string BoolToLDAPBool(bool value)
        {
            return value ? "TRUE" : "FALSE";
        }

        protected string GetDNForCognexUID(string cognexUID, string sectionRDN, LDAPConnection conn)
        {
            string filter = "cognexUID=" + EscapeFilterValue(cognexUID);
            return GetDNForCognexUIDFiltered(cognexUID, sectionRDN, filter, conn);
        }

        /// <summary>
        /// Searches the whole subtree under the section, or under the suffix when sectionRDN is
        /// null, using the caller's filter. It returns the DN of the first match, or null when
        /// nothing matches. The empty attribute array asks for no attribute values, because only
        /// the DN is needed.
        /// </summary>
        protected string GetDNForCognexUIDFiltered(string cognexUID, string sectionRDN, string filter, LDAPConnection conn)
        {
            string[] attributes = new string[] { };
            SearchRequest searchRequest = new SearchRequest(((sectionRDN == null) ? conn.Suffix : sectionRDN + "," + conn.Suffix), filter, SearchScope.Subtree, attributes);
            SearchResponse searchResponse = SendSearchRequest(searchRequest, conn);
            if (searchResponse.Entries.Count == 0)
                return null;

            return searchResponse.Entries[0].DistinguishedName;
        }

        protected bool CheckObjectExistsByDN(string dn, LDAPConnection conn)
        {
            SearchRequest searchRequest = new SearchRequest(dn, DefaultFilter, SearchScope.Base);
            try
            {
                return SendSearchRequest(searchRequest, conn).Entries.Count != 0;
            }
            catch(DirectoryOperationException e)
            {
                // A missing entry comes back from the library as a DirectoryOperationException
                // with NoSuchObject, and that case is turned into false; every other failure is
                // rethrown.
                if (e.Response.ResultCode == ResultCode.NoSuchObject)
                    return false;

                throw e;
            }
        }

        protected long GetLastChangeForDirectory(string directory)
        {
            // Read without taking the lock that SetLastChangeForDirectory uses.
            return _directoryLastChanges[directory];
        }

        protected void SetLastChangeForDirectory(string directory)
        {
            // Locking on the shared table serialises increments from concurrent managers, so two
            // simultaneous changes raise the counter by two.
            lock (_directoryLastChanges)
            {
                _directoryLastChanges[directory]++;
            }
        }

        protected static string EscapeFilterValue(string value)
        {
            if (value == null)
                return null;

            // Each filter special character becomes a backslash plus its two-digit hex code.
            // Backslash must be replaced first; otherwise the backslashes added by the later
            // replacements would be escaped again. For example "a*b" becomes "a\2ab", and a null
            // input stays null.
            return value.Replace("\\", "\\5c")
                        .Replace("*", "\\2a")
                        .Replace("(", "\\28")
                        .Replace(")", "\\29")
                        .Replace("\0", "\\00");
        }
    }
}
