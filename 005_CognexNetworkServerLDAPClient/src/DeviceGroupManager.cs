/*
 * Keeps a tree of device groups as LDAP entries under "ou=DeviceDirectory,<suffix>". Each group's
 * place in the DN tree is its parent link, and its cognexUID attribute is its lasting id. Each
 * public call opens a root connection and goes through private search helpers that turn entries
 * into CognexDeviceGroup objects, filling in the parent id with an extra lookup of the parent
 * entry. Add, rename or move, and subtree delete all stamp the directory's last-change marker in a
 * finally block, and raise a create, change or remove event carrying StatusOK or the exception
 * message before any exception is rethrown. Names and ids are escaped before they go into filters
 * or DNs.
 */
namespace Cognex.NetworkServer.LDAP.Client {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.DirectoryServices.Protocols;
    using Cognex.NetworkServer.ServiceBase.Internal;
    using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

    public class DeviceGroupManager : ManagerBase, IDeviceGroups {
        /// <summary>
        /// The internal constructor limits creation to code in this assembly.
        /// </summary>
        internal DeviceGroupManager() { }

        public long GetLastChange() {
            return GetLastChangeForDirectory(DeviceGroupsOU);
        }

        /// <summary>
        /// A group with an empty CognexUID is treated as new and added; any other group is updated.
        /// Groups are handled in list order on one connection. The first exception stops the loop,
        /// and the groups before it stay written.
        /// </summary>
        public void AddUpdateDeviceGroups(List<CognexDeviceGroup> deviceGroups) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                foreach (var dg in deviceGroups) {
                    if (string.IsNullOrEmpty(dg.CognexUID)) {
                        AddDeviceGroup(dg, conn);
                    } else {
                        UpdateDeviceGroup(dg, conn);
                    }
                }
            }
        }

        /// <summary>
        /// deviceGroup stays null when the lookup throws or finds nothing, so the remove event can
        /// receive a null group along with the error message.
        /// </summary>
        public void DeleteDeviceGroup(string id) {
            CognexDeviceGroup deviceGroup = null;
            try {
                using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                    try {
                        // Looking the group up first turns an unknown id into NoDevicesFound
                        // before any DN resolution. It also gives the remove event the group's
                        // data.
                        deviceGroup = SearchSingleDeviceGroupByID(id, conn);
                        if (deviceGroup == null) {
                            throw new CDSException((int)LdapResponseStatus.NoDevicesFound);
                        }
                        string dn = GetDNForCognexUID(id, ManagerBase.DevicesOU, conn);
                        // The root is recognised by comparing against the same base DN that
                        // SearchDeviceGroups searches under.
                        if(dn.Equals("ou=DeviceDirectory," + conn.Suffix)) {
                            throw new CDSException((int)LdapResponseStatus.CannotDeleteRootDeviceGroup);
                        }

                        string filter = DefaultFilter;
                        // The subtree search returns the group itself plus all its descendants. It
                        // asks only for cognexUID, which each delete below passes on for the
                        // related permissions.
                        var searchRequest = new SearchRequest(dn, filter, SearchScope.Subtree, CognexUIDAttribute);
                        var searchResponse = (SearchResponse)conn.Connection.SendRequest(searchRequest);
                        if (searchResponse == null) {
                            throw new CDSException((int)LdapResponseStatus.NoDevicesFound);
                        }
                        // We build the delete backwards until we get something that is a not a valid response. That is the
                        // Entries are sorted by the shortest to the longest and by processing them backwards we should
                        // get rid of the children first then the parents.
                        var entries = searchResponse.Entries.Cast<SearchResultEntry>().OrderByDescending(y => y.DistinguishedName.Length);
                        foreach (var entry in entries) {
                            DeleteEntryAndRelatedPermissions(entry.DistinguishedName, GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]), conn);
                        }
                    } finally {
                        // The last-change marker is set whether or not the delete finished.
                        SetLastChangeForDirectory(DeviceGroupsOU);
                    }
                }
                DoDeviceGroupRemove(deviceGroup, StatusOK);
            } catch (Exception ex) {
                DoDeviceGroupRemove(deviceGroup, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Behaves exactly like DeleteDeviceGroup and only forwards the call.
        /// </summary>
        public void DeleteDeviceGroupSL(string id) {
            DeleteDeviceGroup(id);
        }

        public CognexDeviceGroup GetRootDeviceGroup() {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                // ManagerBase.DevicesOU is passed as the search filter here. Zero matches give
                // null, and more than one throws.
                return SearchSingleDeviceGroup(ManagerBase.DevicesOU, conn);
            }
        }

        public CognexDeviceGroup GetDeviceGroupByID(string id) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                return SearchSingleDeviceGroupByID(id, conn);
            }
        }

        public CognexDeviceGroup GetDeviceGroupByName(string name) {
            // Escaping makes filter characters in the name literal, so "Line*1" becomes "Line\2a1"
            // instead of a wildcard. The search covers the whole tree, so the same name under two
            // parents makes SearchSingleDeviceGroup throw.
            string filter = "(&(objectclass=cognexDeviceGroup)(ou=" + EscapeFilterValue(name) + "))";
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                return SearchSingleDeviceGroup(filter, conn);
            }
        }

        public List<CognexDeviceGroup> GetDeviceGroups() {
            string filter = "objectclass=cognexDeviceGroup";
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                // Returns every group, including the root, whose ParentCognexUID is empty. Each
                // other group costs one extra parent lookup.
                return SearchDeviceGroups(filter, conn);
            }
        }

        /// <summary>
        /// Raised after each add, update and delete attempt with StatusOK or the exception message.
        /// Exceptions thrown by handlers are swallowed by the Do* helpers.
        /// </summary>
        public event AddDeviceGroupDelegate DeviceGroupCreate;
        public event UpdateDeviceGroupDelegate DeviceGroupChange;
        public event DeleteDeviceGroupDelegate DeviceGroupRemove;

        private void AddDeviceGroup(CognexDeviceGroup deviceGroup, LDAPConnection conn) {
            try {
                // The new GUID is written into the caller's object before anything else, so the
                // object keeps that id even when the add fails.
                deviceGroup.CognexUID = Guid.NewGuid().ToString();
                // A parent id that matches no group leaves parentDeviceGroup null. Building the DN
                // from it then throws, and the create event reports that exception's message.
                CognexDeviceGroup parentDeviceGroup = SearchSingleDeviceGroupByID(deviceGroup.ParentCognexUID, conn);
                AddRequest request = new AddRequest(GetDeviceGroupDN(deviceGroup, parentDeviceGroup, conn), System.Array.Empty<DirectoryAttribute>());
                request.Attributes.Add(new DirectoryAttribute(ObjectClass, DeviceGroupObjectClasses));
                request.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, deviceGroup.CognexUID));
                request.Attributes.Add(new DirectoryAttribute(DeviceGroupName, deviceGroup.Name));

                SendAddRequest(request, conn);
                DoDeviceGroupCreate(deviceGroup, StatusOK);
            } catch (Exception ex) {
                DoDeviceGroupCreate(deviceGroup, ex.Message);
                throw;
            } finally {
                SetLastChangeForDirectory(DeviceGroupsOU);
            }
        }

        private void UpdateDeviceGroup(CognexDeviceGroup deviceGroup, LDAPConnection conn) {
            CognexDeviceGroup oldDeviceGroup = null;
            try {
                if (string.IsNullOrEmpty(deviceGroup.CognexUID)) {
                    throw new CDSException((int)LdapResponseStatus.CannotModifyNodeMissingCognexUID);
                }
                // The old state is read through the public GetDeviceGroupByID, which opens its own
                // connection instead of using conn.
                oldDeviceGroup = GetDeviceGroupByID(deviceGroup.CognexUID);
                if (oldDeviceGroup == null) {
                    throw new CDSException((int)LdapResponseStatus.CannotModifyNodeMissingCognexUID);
                }

                // The order of the following two modifications must be preserved.
                // Both of the operations as well as the name attribute modification are optional,
                // and LDAP updates won't be done with attributes not changed so when the OU is changed we send on a name change.                
                // This way an error is returned by LDAP for no changes made anywhere.
                // The other order will allow the update to be done without an error if only the parent is changed.
                if (!object.Equals(deviceGroup.ParentCognexUID, oldDeviceGroup.ParentCognexUID) || !object.Equals(deviceGroup.Name, oldDeviceGroup.Name)) {
                    // As in AddDeviceGroup, a ParentCognexUID that matches no group leaves
                    // parentDeviceGroup null, and resolving its DN then throws.
                    CognexDeviceGroup parentDeviceGroup = GetDeviceGroupByID(deviceGroup.ParentCognexUID);
                    // The DN is resolved by cognexUID before the move, so it still points at the
                    // old location.
                    string oldDN = GetDeviceGroupDN(deviceGroup, conn);
                    string newParent = GetDeviceGroupDN(parentDeviceGroup, conn);
                    // The new RDN is always built from the new name, so a pure move sends the
                    // unchanged name as the RDN.
                    string rdn = "ou=" + EscapeDNValue(deviceGroup.Name);
                    ModifyDNRequest request = new ModifyDNRequest(oldDN, newParent, rdn);
                    SendModifyDNRequest(request, conn);
                }

                List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();
                if (!object.Equals(deviceGroup.Name, oldDeviceGroup.Name)) {
                    modifications.Add(GetDirectoryAttributeModification(DeviceGroupName, deviceGroup.Name, DirectoryAttributeOperation.Replace));
                }

                // With no name change there is nothing to replace. This also covers a pure move
                // already sent above, and the finally block still sets the last-change marker.
                if (modifications.Count == 0) {
                    DoDeviceGroupChange(oldDeviceGroup, deviceGroup, StatusOK);
                    return;
                }
                // Resolving the DN by cognexUID again finds the entry at its location after any
                // rename or move.
                ModifyRequest modifyRequest = new ModifyRequest(GetDeviceGroupDN(deviceGroup, conn), modifications.ToArray());
                SendModifyRequest(modifyRequest, conn);
                DoDeviceGroupChange(oldDeviceGroup, deviceGroup, StatusOK);
            } catch (Exception ex) {
                // oldDeviceGroup is null when the UID check failed before the lookup or the
                // lookup found nothing.
                DoDeviceGroupChange(oldDeviceGroup, deviceGroup, ex.Message);
                throw;
            } finally {
                SetLastChangeForDirectory(DeviceGroupsOU);
            }
        }

        /// <summary>
        /// The filter has only a cognexUID term, so any entry under the device directory carrying
        /// that id matches and is read as a group.
        /// </summary>
        private CognexDeviceGroup SearchSingleDeviceGroupByID(string id, LDAPConnection conn) {
            string filter = $"cognexUID={EscapeFilterValue(id)}";
            return SearchSingleDeviceGroup(filter, conn);
        }

        /// <summary>
        /// Zero matches give null, and one match is returned. More than one throws a CDSException
        /// with GroupNotFoundbyName.
        /// </summary>
        private CognexDeviceGroup SearchSingleDeviceGroup(string filter, LDAPConnection conn) {
            var deviceGroups = SearchDeviceGroups(filter, conn);
            if (deviceGroups.Count == 0) // No results were found for the given SearchFilter
                return null;
            if (deviceGroups.Count > 1)  // More them 1 result were found: ouch!
                throw new CDSException((int)LdapResponseStatus.GroupNotFoundbyName);
            return deviceGroups[0];
        }

        /// <summary>
        /// Searches from the device directory base, base entry included, asking for AllAttributes;
        /// every caller here uses the default Subtree scope.
        /// </summary>
        private List<CognexDeviceGroup> SearchDeviceGroups(string filter, LDAPConnection conn, SearchScope searchScope = SearchScope.Subtree) {
            string dn = "ou=DeviceDirectory," + conn.Suffix;
            var searchRequest = new SearchRequest(dn, // base to search under
                                                       filter, // Search Filter
                                                       searchScope, // Scope to search
                                                       AllAttributes
                                                       ); // Attribute filters
            var searchResponse = SendSearchRequest(searchRequest, conn);
            List<CognexDeviceGroup> deviceGroups = new List<CognexDeviceGroup>();

            foreach (SearchResultEntry entry in searchResponse.Entries)
            {
                var deviceGroup = LDAPEntryToDeviceGroup(entry);
                // Only the base entry gets an empty parent id. For every other entry, the parent's
                // cognexUID is read from the DN one level up with a separate GetAttribute call on
                // the same connection.
                if (dn.Equals(entry.DistinguishedName))
                    deviceGroup.ParentCognexUID = string.Empty; //This is the root meaning no parent
                else
                     deviceGroup.ParentCognexUID = GetAttribute(CognexUIDAttribute, GetParentDN(entry.DistinguishedName), conn);
                deviceGroups.Add(deviceGroup);
            }

            return deviceGroups;
        }

        /// <summary>
        /// Maps the ou and cognexUID attributes; ParentCognexUID is left for the caller to fill in.
        /// </summary>
        private CognexDeviceGroup LDAPEntryToDeviceGroup(SearchResultEntry entry) {
            string name = GetAttributeFirstValue(entry.Attributes[DeviceGroupName]);
            string cognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);

            return new CognexDeviceGroup
            {
                Name = name,
                CognexUID = cognexUID,
            };
        }

        private string GetDeviceGroupDN(CognexDeviceGroup deviceGroup, CognexDeviceGroup parentDeviceGroup, LDAPConnection conn) {
            return "ou=" + EscapeDNValue(deviceGroup.Name) + "," + GetDeviceGroupDN(parentDeviceGroup, conn);
        }

        /// <summary>
        /// Finds the DN by cognexUID under ManagerBase.DevicesOU, so the result reflects where the
        /// entry is now; only the object's id is used.
        /// </summary>
        private string GetDeviceGroupDN(CognexDeviceGroup deviceGroup, LDAPConnection conn) {
            return GetDNForCognexUID(deviceGroup.CognexUID, ManagerBase.DevicesOU,conn);
        }

        /// <summary>
        /// Exceptions from event handlers are swallowed, so a failing subscriber cannot replace the
        /// result or the exception the caller is about to rethrow.
        /// </summary>
        private void DoDeviceGroupCreate(CognexDeviceGroup deviceGroup, string status) {
            try {
                DeviceGroupCreate?.Invoke(deviceGroup,status);
            } catch (Exception) { }
        }

        private void DoDeviceGroupChange(CognexDeviceGroup oldDeviceGroup, CognexDeviceGroup newDeviceGroup, string status) {
            try {
                DeviceGroupChange?.Invoke(oldDeviceGroup,newDeviceGroup,status);
            } catch (Exception) { }
        }

        private void DoDeviceGroupRemove(CognexDeviceGroup deviceGroup, string status) {
            try {
                DeviceGroupRemove?.Invoke(deviceGroup,status);
            } catch (Exception) { }
        }

        /// <summary>
        /// Escapes the characters that are special in LDAP search filters as a backslash plus two
        /// hex digits, so "a(b)*" becomes "a\28b\29\2a". Other characters pass through unchanged,
        /// and a null value comes back null.
        /// </summary>
        private static string EscapeFilterValue(string value) {
            if (value == null)
                return null;
            var builder = new StringBuilder(value.Length);
            foreach (char c in value) {
                switch (c) {
                    case '\\': builder.Append("\\5c"); break;
                    case '*': builder.Append("\\2a"); break;
                    case '(': builder.Append("\\28"); break;
                    case ')': builder.Append("\\29"); break;
                    case '\0': builder.Append("\\00"); break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Escapes a value for use as a DN attribute value. Separator and quoting characters get a
        /// leading backslash and NUL becomes \00. A space is escaped only at the start or end, and
        /// '#' only at the start, so " A,B" becomes "\ A\,B". A null value comes back null.
        /// </summary>
        private static string EscapeDNValue(string value) {
            if (value == null)
                return null;
            var builder = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                switch (c) {
                    case ',': case '+': case '"': case '\\': case '<': case '>': case ';': case '=':
                        builder.Append('\\').Append(c); break;
                    case '\0': builder.Append("\\00"); break;
                    case ' ':
                        if (i == 0 || i == value.Length - 1) builder.Append("\\ "); else builder.Append(c);
                        break;
                    case '#':
                        if (i == 0) builder.Append("\\#"); else builder.Append(c);
                        break;
                    default: builder.Append(c); break;
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Group names live in the ou attribute, the same attribute used as the RDN, so a rename
        /// changes both the DN and this attribute.
        /// </summary>
        private const string DeviceGroupName = "ou";
        /// <summary>
        /// Object classes given to every new group entry.
        /// </summary>
        private static readonly object[] DeviceGroupObjectClasses = { "top", "cognexDeviceGroup" };
    }
}
