/*
 * Manages privilege entries in an LDAP directory below the cn=ALL entry of ou=PrivilegeDirectory.
 * It reads entries into CognexPrivilege objects, adds, renames, modifies and deletes them, and
 * raises create, change and remove events with a status string. Each public method opens its own
 * root connection and disposes it on return, while the private helpers take that connection as a
 * parameter. Reads go through SearchPrivileges, which pages through results and resolves each
 * entry's parent UID with an extra lookup. Once a connection is open, each write path records a
 * change on the privileges OU in a finally block, so GetLastChange moves even when a write fails.
 */
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Subscribers to the three events are called synchronously on the calling thread after each
    /// write, and any exception they throw is swallowed.
    /// </summary>
    public class PrivilegeManager : ManagerBase, IPrivileges
    {
        /// <summary>
        /// RDN of the root privilege. DeletePrivilege compares against it to refuse deleting that
        /// entry, and SearchPrivileges uses the same entry as its search base.
        /// </summary>
        const string AllPrivileges = "cn=ALL";
        const string Name = "cn";
        /// <summary>
        /// Serves two roles: the LDAP paged-results size in SearchPrivileges, and the page length
        /// for GetPrivilegesPage and GetPrivilegesPageCount.
        /// </summary>
        const int PrivilegeSearchPageSize = 100;
        /// <summary>
        /// Object classes written on each new privilege entry in AddPrivilege.
        /// </summary>
        private static readonly object[] PrivilegeObjectClasses = { "top", "cognexPrivilege" };

        public event AddPrivilegeDelegate PrivilegeCreate;
        public event UpdatePrivilegeDelegate PrivilegeChange;
        public event DeletePrivilegeDelegate PrivilegeRemove;

        internal PrivilegeManager()
        {
        }

        /// <summary>
        /// Reads the change marker that every privilege write updates in its finally block, so
        /// callers can detect that the privilege tree changed.
        /// </summary>
        public long GetLastChange()
        {
            return GetLastChangeForDirectory(PrivilegesOU);
        }

        /// <summary>
        /// Items are processed in order on one connection, so a failure stops the loop and earlier
        /// items stay written. The existence check for a given UID opens a separate connection each
        /// time.
        /// </summary>
        public void AddUpdatePrivileges(List<CognexPrivilege> privileges)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                foreach (var privilege in privileges)
                {
                    if (string.IsNullOrEmpty(privilege.CognexUID))
                    {
                        // Add new entry
                        AddPrivilege(privilege, conn);
                    }
                    else if (GetPrivilegeByID(privilege.CognexUID) == null)
                    {
                        // Add new entry with pre-defined UID
                        AddPrivilege(privilege, conn, privilege.CognexUID);
                    }
                    else
                    {
                        // Update existing entry
                        UpdatePrivilege(privilege, conn);
                    }
                }
            }
        }

        /// <summary>
        /// Looks the entry up by UID before deleting, so the root privilege can be refused and the
        /// remove event can carry the deleted object. An unknown UID deletes nothing but still
        /// raises the remove event with a null privilege and StatusOK.
        /// </summary>
        public void DeletePrivilege(string id)
        {
            CognexPrivilege theOldPrivilege = null;
            try
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection())
                {
                    try
                    {
                        theOldPrivilege = SearchSinglePrivilegeByID(id, conn);
                        if (theOldPrivilege != null)
                        {
                            // Comparing the rebuilt RDN (a name of ALL gives cn=ALL) blocks
                            // deletion of the root privilege. The exception still passes through
                            // the finally and the outer catch, so the remove event reports its
                            // message.
                            if (AllPrivileges.Equals("cn=" + theOldPrivilege.Name))
                            {
                                throw new CDSException((int)CentralizedDataStore.DBErrors.DB_E_PRIVILEGELOCKED);
                            }

                            DeleteRequest request = new DeleteRequest(GetPrivilegeDN(theOldPrivilege, conn));
                            SendDeleteRequest(request, conn);
                        }
                    }
                    finally
                    {
                        // Runs whether or not a delete was sent, so the change marker is updated
                        // even for an unknown UID or a failed delete.
                        SetLastChangeForDirectory(PrivilegesOU);
                    }
                }

                DoPrivilegeRemove(theOldPrivilege, StatusOK);
            }
            catch (Exception ex)
            {
                // theOldPrivilege is still null here if the lookup itself failed.
                DoPrivilegeRemove(theOldPrivilege, ex.Message);
                throw;
            }
        }

        public void DeletePrivilegeSL(string id)
        {
            DeletePrivilege(id);
        }

        /// <summary>
        /// Base scope on the cn=ALL search base returns at most that one entry, so the cn=* filter
        /// only needs to match it.
        /// </summary>
        public CognexPrivilege GetRootPrivilege()
        {
            string filter = Name + "=*";
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return SearchSinglePrivilege(filter, conn, SearchScope.Base);
            }
        }

        public CognexPrivilege GetPrivilegeByName(string name)
        {
            // Escaping keeps characters such as * or ( in a name from changing the filter, so a
            // name is matched literally; more than one match throws.
            string filter = Name + "=" + EscapeFilterValue(name);
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return SearchSinglePrivilege(filter, conn);
            }
        }

        public CognexPrivilege GetPrivilegeByID(string id)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return SearchSinglePrivilegeByID(id, conn);
            }
        }

        public List<CognexPrivilege> GetPrivileges()
        {
            string filter = Name + "=*";
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                return SearchPrivileges(filter, conn);
            }
        }

        /// <summary>
        /// Loads every privilege, then slices the list in memory. For 250 privileges, page 2 starts
        /// at index 200 and takes Math.Min(100, 50) = 50 entries.
        /// </summary>
        public List<CognexPrivilege> GetPrivilegesPage(int page)
        {
            string filter = Name + "=*";
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                var allPrivileges = SearchPrivileges(filter, conn);
                return allPrivileges.GetRange(page * PrivilegeSearchPageSize, Math.Min(PrivilegeSearchPageSize, allPrivileges.Count - (page * PrivilegeSearchPageSize)));
            }
        }

        public int GetPrivilegesPageCount()
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection())
            {
                string filter = Name + "=*";
                // Counts entries under ou=PrivilegeDirectory with a single unpaged search, not
                // through SearchPrivileges.
                SearchRequest searchRequest = new SearchRequest("ou=PrivilegeDirectory," + conn.Suffix, filter, SearchScope.Subtree, null);
                var response = SendSearchRequest(searchRequest, conn);

                // Ceiling division: 0 entries give 0 pages, 100 give (99 / 100) + 1 = 1, and 101
                // give 2.
                return response.Entries.Count == 0 ? 0 : (response.Entries.Count - 1) / PrivilegeSearchPageSize + 1;
            }
        }

        /// <summary>
        /// Places the new entry under its parent's DN, found through ParentCognexUID, and writes
        /// the UID, the flags and any non-empty name and description lists as attributes. The
        /// caller's object is changed, because its CognexUID is set before the request is sent.
        /// </summary>
        private void AddPrivilege(CognexPrivilege privilege, LDAPConnection conn, string uid = null)
        {
            try
            {
                // Without a given UID one is generated from the name: a name of Edit gives Edit=
                // followed by a new GUID.
                privilege.CognexUID = uid ?? privilege.Name + "=" + Guid.NewGuid().ToString();
                CognexPrivilege theParentPrivilege = SearchSinglePrivilegeByID(privilege.ParentCognexUID, conn);

                AddRequest request = new AddRequest(GetPrivilegeDN(privilege, theParentPrivilege, conn), new DirectoryAttribute[] { });
                request.Attributes.Add(new DirectoryAttribute(ObjectClass, PrivilegeObjectClasses));
                request.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, privilege.CognexUID));
                request.Attributes.Add(new DirectoryAttribute(PrivilegeFlagsAttribute, privilege.Flags.ToString()));
                if (privilege.PrivilegeNames != null && privilege.PrivilegeNames.Count > 0)
                {
                    request.Attributes.Add(new DirectoryAttribute(PrivilegeNameAttribute, privilege.PrivilegeNames.ToArray()));
                }
                if (privilege.PrivilegeDescriptions != null && privilege.PrivilegeDescriptions.Count > 0)
                {
                    request.Attributes.Add(new DirectoryAttribute(PrivilegeDescAttribute, privilege.PrivilegeDescriptions.ToArray()));
                }
                SendAddRequest(request, conn);

                DoPrivilegeCreate(privilege, StatusOK);
            }
            catch (DirectoryOperationException ex) when (ex.Response.ErrorMessage?.Contains("unique") == true)
            {
                // The server reports a duplicate as an error message containing "unique". That
                // case is turned into DB_E_PRIVILEGEALREADYEXIST; other failures go to the next catch.
                throw new CDSException((int)CentralizedDataStore.DBErrors.DB_E_PRIVILEGEALREADYEXIST);
            }
            catch (Exception ex)
            {
                // Reached for every failure except the duplicate case, so a duplicate raises no
                // create event; the finally still updates the marker.
                DoPrivilegeCreate(privilege, ex.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(PrivilegesOU);
            }
        }

        /// <summary>
        /// Rejects an empty UID and any change of parent. It then applies a rename with a ModifyDN
        /// request before the attribute changes, and raises the change event only if attributes
        /// were modified.
        /// </summary>
        private void UpdatePrivilege(CognexPrivilege privilege, LDAPConnection conn)
        {
            CognexPrivilege theOldPrivilege = null;
            try
            {
                if (string.IsNullOrEmpty(privilege.CognexUID))
                {
                    throw new CDSException((int)CentralizedDataStore.DBErrors.DB_E_INVALIDARG);
                }

                // GetPrivilegeByID opens its own connection for this lookup. The stored values are
                // compared field by field below so only the needed modifications are built.
                theOldPrivilege = GetPrivilegeByID(privilege.CognexUID);

                //update is only allowed when the Parent does not change
                if (theOldPrivilege.ParentCognexUID == null || privilege.ParentCognexUID == null || theOldPrivilege.ParentCognexUID != privilege.ParentCognexUID)
                {
                    throw new CDSException((int)CentralizedDataStore.DBErrors.DB_E_INVALIDARG);
                }

                //Update operations must be done in the specific order below to ensure ACL is not violated:
                // 1. Privilege name
                if (!Equals(privilege.Name, theOldPrivilege.Name))
                {
                    CognexPrivilege theParentPrivilege = GetPrivilegeByID(privilege.ParentCognexUID);
                    // The current DN is found from the UID rather than built from the new name, so
                    // it still points at the entry before the rename.
                    String objectDN = GetPrivilegeDN(privilege, conn);
                    String destinationParentDN = GetPrivilegeDN(theParentPrivilege, conn);
                    // A name of A,B becomes the RDN cn=A\,B.
                    String relativeDN = string.Format("cn={0}", EscapeDNValue(privilege.Name));

                    // The parent DN stays the same, so only the RDN changes.
                    ModifyDNRequest request = new ModifyDNRequest(objectDN, destinationParentDN, relativeDN);
                    SendModifyDNRequest(request, conn);
                }

                //2. Everything else
                List<DirectoryAttributeModification> dirModifs = new List<DirectoryAttributeModification>();
                if (!Equals(privilege.Name, theOldPrivilege.Name))
                {
                    dirModifs.Add(GetDirectoryAttributeModification(Name, privilege.Name, DirectoryAttributeOperation.Replace));
                }
                if (!Equals(privilege.Flags, theOldPrivilege.Flags))
                {
                    dirModifs.Add(GetDirectoryAttributeModification(PrivilegeFlagsAttribute, privilege.Flags.ToString(), DirectoryAttributeOperation.Replace));
                }
                // A null list counts as empty; the stored lists are never null.
                if (!(privilege.PrivilegeNames ?? new List<String>()).SequenceEqual(theOldPrivilege.PrivilegeNames))
                {
                    if (privilege.PrivilegeNames != null && privilege.PrivilegeNames.Count > 0)
                    {
                        dirModifs.Add(GetDirectoryAttributeModification(PrivilegeNameAttribute, privilege.PrivilegeNames.ToArray(), DirectoryAttributeOperation.Replace));
                    }
                    else
                    {
                        // An empty or null new list deletes the whole attribute instead of
                        // replacing it with no values.
                        dirModifs.Add(GetDirectoryAttributeModification(PrivilegeNameAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                    }
                }
                if (!(privilege.PrivilegeDescriptions ?? new List<String>()).SequenceEqual(theOldPrivilege.PrivilegeDescriptions))
                {
                    if (privilege.PrivilegeDescriptions != null && privilege.PrivilegeDescriptions.Count > 0)
                    {
                        dirModifs.Add(GetDirectoryAttributeModification(PrivilegeDescAttribute, privilege.PrivilegeDescriptions.ToArray(), DirectoryAttributeOperation.Replace));
                    }
                    else
                    {
                        dirModifs.Add(GetDirectoryAttributeModification(PrivilegeDescAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                    }
                }

                //only send a modify request if we are actually modifying something
                if (dirModifs.Count == 0)
                {
                    // Returns before the change event, so an update with no attribute changes
                    // raises no event, though the finally still updates the marker. A rename alone
                    // still counts as a change, because the cn replacement is always added with
                    // it.
                    return;
                }

                // The DN is looked up again by UID, after any rename has been applied.
                ModifyRequest modifyRequest = new ModifyRequest(GetPrivilegeDN(privilege, conn), dirModifs.ToArray());

                //send modify request
                SendModifyRequest(modifyRequest, conn);

                DoPrivilegeChange(theOldPrivilege, privilege, StatusOK);
            }
            catch (Exception ex)
            {
                // theOldPrivilege is null if validation failed before the lookup.
                DoPrivilegeChange(theOldPrivilege, privilege, ex.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(PrivilegesOU);
            }
        }

        /// <summary>
        /// Looks up by the cognexUID attribute with the value escaped; returns null when nothing
        /// matches.
        /// </summary>
        private CognexPrivilege SearchSinglePrivilegeByID(string id, LDAPConnection conn)
        {
            string filter = "cognexUID=" + EscapeFilterValue(id);
            return SearchSinglePrivilege(filter, conn);
        }

        /// <summary>
        /// Turns a search into a single result: no match gives null, and more than one throws
        /// DB_E_INVALIDSEARCHITERATOR rather than picking one.
        /// </summary>
        private CognexPrivilege SearchSinglePrivilege(string filter, LDAPConnection conn, SearchScope searchScope = SearchScope.Subtree)
        {
            List<CognexPrivilege> result = SearchPrivileges(filter, conn, searchScope);
            if (result.Count == 0)
            {
                return null;
            }
            else if (result.Count > 1)
            {
                throw new CDSException((int)CentralizedDataStore.DBErrors.DB_E_INVALIDSEARCHITERATOR);
            }

            return result[0];
        }

        /// <summary>
        /// Searches from the cn=ALL entry, so with Subtree scope the root privilege and everything
        /// beneath it are in scope. Results come in pages of PrivilegeSearchPageSize through the
        /// paged-results control, and each response's cookie is sent back until the server returns
        /// an empty one.
        /// </summary>
        private List<CognexPrivilege> SearchPrivileges(string filter, LDAPConnection conn, SearchScope searchScope = SearchScope.Subtree)
        {
            string baseObjectPrivilegeNameAll = "cn=ALL,ou=PrivilegeDirectory," + conn.Suffix;

            // create search request
            SearchRequest request = new SearchRequest(baseObjectPrivilegeNameAll, filter, searchScope, AllAttributes);
            List<CognexPrivilege> results = new List<CognexPrivilege>();

            PageResultRequestControl pageRequestControl = new PageResultRequestControl(PrivilegeSearchPageSize);
            request.Controls.Add(pageRequestControl);

            while (true) // we break the loop once the page request cookie is null
            {
                // send search request
                SearchResponse response = SendSearchRequest(request, conn);
                // Reads the first response control as the paging response.
                PageResultResponseControl pageResponseControl = (PageResultResponseControl)response.Controls[0];

                foreach (SearchResultEntry entry in response.Entries)
                {
                    var curPrivilege = LDAPEntryToPrivilege(entry);

                    // we can't run ACL on the ALL privileges, so we need to hardcode the result
                    if (string.Equals(baseObjectPrivilegeNameAll, entry.DistinguishedName))
                    {
                        curPrivilege.ParentCognexUID = string.Empty;
                    }
                    else
                    {
                        // Each non-root entry costs one more query: the parent DN is taken from
                        // the entry's DN and its cognexUID attribute is read.
                        curPrivilege.ParentCognexUID = GetAttribute(CognexUIDAttribute, GetParentDN(entry.DistinguishedName), conn);
                    }

                    results.Add(curPrivilege);
                }

                // continue paging or end
                if (pageResponseControl.Cookie.Length == 0)
                {
                    break;
                }
                // Reusing the same control object carries the cookie into the next request.
                pageRequestControl.Cookie = pageResponseControl.Cookie;
            }

            return results;
        }

        /// <summary>
        /// Missing flags become 0, and missing name or description attributes become empty lists,
        /// which UpdatePrivilege relies on when comparing lists. ParentCognexUID is left for the
        /// caller to fill.
        /// </summary>
        private CognexPrivilege LDAPEntryToPrivilege(SearchResultEntry entry)
        {
            var theName = GetAttributeFirstValue(entry.Attributes[Name]);
            var theFullName = entry.DistinguishedName;
            var theCognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
            var theFlagsAsString = GetAttributeFirstValue(entry.Attributes[PrivilegeFlagsAttribute]);
            // int.Parse throws if the stored flags are not a plain integer.
            var theFlags = theFlagsAsString != null ? int.Parse(theFlagsAsString) : 0;
            var namesDirAttr = entry.Attributes[PrivilegeNameAttribute];
            var theNames = namesDirAttr != null ? GetAttributeValues(namesDirAttr) : new List<String>();
            var descDirAttr = entry.Attributes[PrivilegeDescAttribute];
            var theDescriptions = descDirAttr != null ? GetAttributeValues(descDirAttr) : new List<String>();

            CognexPrivilege privilege = new CognexPrivilege()
            {
                Name = theName,
                FullName = theFullName,
                CognexUID = theCognexUID,
                Flags = theFlags,
                PrivilegeNames = theNames,
                PrivilegeDescriptions = theDescriptions
            };

            return privilege;
        }

        /// <summary>
        /// Builds the DN for an entry that does not exist yet from its escaped name and the
        /// parent's DN, so the result is cn=Edit followed by the parent's DN.
        /// </summary>
        private string GetPrivilegeDN(CognexPrivilege privilege, CognexPrivilege parentPrivilege, LDAPConnection conn)
        {
            return string.Format("cn={0},{1}", EscapeDNValue(privilege.Name), GetPrivilegeDN(parentPrivilege, conn));
        }

        /// <summary>
        /// Works only for entries that already exist, because the DN is looked up through the UID
        /// within the privileges OU.
        /// </summary>
        private string GetPrivilegeDN(CognexPrivilege privilege, LDAPConnection conn)
        {
            return GetDNForCognexUID(privilege.CognexUID, PrivilegesOU, conn);
        }

        /// <summary>
        /// Escapes a value for use as an RDN value. Special characters get a backslash, NUL becomes
        /// \00, and a leading or trailing space and a leading # are escaped. The value " a#b "
        /// becomes "\ a#b\ ", and the # stays as is because it is not first. Null is returned as
        /// null.
        /// </summary>
        private static string EscapeDNValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case ',':
                    case '+':
                    case '"':
                    case '\\':
                    case '<':
                    case '>':
                    case ';':
                    case '=':
                        escaped.Append('\\').Append(c); break;
                    case '\0': escaped.Append("\\00"); break;
                    case ' ':
                        if (i == 0 || i == value.Length - 1) { escaped.Append("\\ "); } else { escaped.Append(c); }
                        break;
                    case '#':
                        if (i == 0) { escaped.Append("\\#"); } else { escaped.Append(c); }
                        break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Escapes a value for a search filter by replacing backslash, *, (, ) and NUL with
        /// backslash hex codes, so a*(b) becomes a\2a\28b\29 and the value is matched literally.
        /// Null is returned as null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(c); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Raises the create event with StatusOK or an exception message. Exceptions thrown by
        /// subscribers are swallowed, so they cannot change the result of the write.
        /// </summary>
        private void DoPrivilegeCreate(CognexPrivilege privilege, string status)
        {
            try
            {
                if (PrivilegeCreate != null)
                {
                    PrivilegeCreate(privilege, status);
                }
            }
            catch (Exception)
            {
                // user code should't crash us
            }
        }
        /// <summary>
        /// Receives both the stored and the requested privilege; the stored one may be null when
        /// the update failed before the lookup.
        /// </summary>
        private void DoPrivilegeChange(CognexPrivilege oldPrivilege, CognexPrivilege newPrivilege, string status)
        {
            try
            {
                if (PrivilegeChange != null)
                {
                    PrivilegeChange(oldPrivilege, newPrivilege, status);
                }
            }
            catch (Exception)
            {
                // user code should't crash us
            }
        }

        /// <summary>
        /// The privilege is null when no entry matched the UID or the lookup failed.
        /// </summary>
        private void DoPrivilegeRemove(CognexPrivilege privilege, string status)
        {
            try
            {
                if (PrivilegeRemove != null)
                {
                    PrivilegeRemove(privilege, status);
                }
            }
            catch (Exception)
            {
                // user code should't crash us
            }
        }
    }
}
