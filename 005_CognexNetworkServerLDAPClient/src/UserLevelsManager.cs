/*
 * Stores and retrieves user levels as LDAP entries one level below the UserLevelDirectory
 * organizational unit: finding them by UID, by name or all at once, adding or updating a batch,
 * and deleting one. Each public call opens a root connection from LDAPConnectionFactory and
 * disposes it when done, and a batch shares one connection across its items. Every write path
 * stamps the directory change time in a finally block, then raises a create, change or remove
 * event with StatusOK or the exception message before any rethrow. Values placed in search filters
 * and DNs are escaped first by EscapeFilterValue and EscapeDNValue.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using Cognex.NetworkServer.ServiceBase;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// The user-level service class.
    /// </summary>
    public class UserLevelsManager : ManagerBase, IUserLevels
    {
        /// <summary>
        /// The user-level attribute name.
        /// </summary>
        private const string Name = "cn";

        internal UserLevelsManager()
        {
        }

        /// <summary>
        /// The stamp read here is refreshed by every add, update and delete below, even when the
        /// write fails.
        /// </summary>
        public long GetLastChange() => GetLastChangeForDirectory(UserLevelsOU);
        /// <summary>
        /// Items with an empty CognexUID are added; the rest go through UpdateUserLevel, which
        /// itself falls back to adding when no stored entry matches. The loop stops at the first
        /// exception, so earlier items stay written and later ones are not attempted.
        /// </summary>
        public void AddUpdateUserLevels(List<UserLevel> userLevels)
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                foreach (UserLevel ul in userLevels)
                {
                    if (string.IsNullOrEmpty(ul.CognexUID))
                    {
                        AddUserLevel(ul, conn);
                    }
                    else
                    {
                        UpdateUserLevel(ul, conn);
                    }
                }
            }
        }

        /// <summary>
        /// On failure, ul is still null if the lookup found nothing or threw, so the remove event
        /// then carries a null user level together with the message.
        /// </summary>
        public void DeleteUserLevel(string id)
        {
            UserLevel ul = null;
            try
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection(false))
                {
                    try
                    {
                        string filter = "cognexUID=" + EscapeFilterValue(id);
                        ul = SearchSingleUserLevel(filter, conn);
                        if (ul == null)
                        {
                            // Thrown inside the inner try, so the finally still stamps the change
                            // time and the outer catch raises the remove event before rethrowing.
                            throw new CDSException(CDSException.ENTRY_TO_DELETE_NOT_FOUND);
                        }
                        var dn = GetUserLevelDN(ul, conn);
                        DeleteEntryAndRelatedPermissions(dn, ul.CognexUID, conn);
                    }
                    finally
                    {
                        SetLastChangeForDirectory(UserLevelsOU);
                    }
                }
                // The success event fires only after the using block has disposed the connection.
                DoUserLevelRemove(ul, StatusOK);
            }
            catch (Exception ex)
            {
                DoUserLevelRemove(ul, ex.Message);
                throw;
            }
        }

        public void DeleteUserLevelSL(string id)
        {
            // Behaves exactly like DeleteUserLevel.
            DeleteUserLevel(id);
        }

        public UserLevel GetUserLevelByID(string id)
        {
            // Returns null when no entry has this UID and throws TOO_MANY_RESULTS when several do.
            var filter = "cognexUID=" + EscapeFilterValue(id);
            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchSingleUserLevel(filter, conn);
            }
        }

        public UserLevel GetUserLevelByName(string name)
        {
            // Matches on the cn attribute; for example "a*b" becomes cn=a\2ab, so the asterisk is
            // matched literally instead of as a wildcard.
            string filter = Name + "=" + EscapeFilterValue(name);
            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchSingleUserLevel(filter, conn);
            }
        }

        public List<UserLevel> GetUserLevels()
        {
            // The presence filter cn=* matches every direct child of the OU that has a cn value.
            string filter = Name + "=*";
            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchUserLevels(filter, conn);
            }
        }

        /// <summary>
        /// The Do* helpers swallow subscriber exceptions, so a handler that throws does not change
        /// the outcome of the write.
        /// </summary>
        public event AddUserLevelDelegate UserLevelCreate;
        public event UpdateUserLevelDelegate UserLevelChange;
        public event DeleteUserLevelDelegate UserLevelRemove;

        /// <summary>
        /// Both privilege lists are checked for existing DNs before anything is written. The
        /// passed-in object is modified: it gets a new GUID when its UID is empty, and a null
        /// PrivilegesVisible becomes a list.
        /// </summary>
        private void AddUserLevel(UserLevel userLevel, LDAPConnection conn)
        {
            try
            {
                CheckUserLevelPrivileges(userLevel.PrivilegesVisible, conn);
                CheckUserLevelPrivileges(userLevel.PrivilegesModify, conn);

                // When reached from the update fallback the supplied UID is kept, so the stored
                // entry carries the caller's UID.
                userLevel.CognexUID = string.IsNullOrEmpty(userLevel.CognexUID)
                                          ? Guid.NewGuid().ToString()
                                          : userLevel.CognexUID;

                var addReq =
                    new AddRequest(GetUserLevelDN(userLevel, conn));
                addReq.Attributes.Add(new DirectoryAttribute(ObjectClass, ObjectClasses));
                addReq.Attributes.Add(
                    new DirectoryAttribute(CognexUIDAttribute, userLevel.CognexUID));
                addReq.Attributes.Add(new DirectoryAttribute(
                                          CognexLoginTimeoutAttribute, userLevel.LoginTimeout.ToString()));
                if (userLevel.PrivilegesVisible == null)
                {
                    userLevel.PrivilegesVisible = new List<string>();
                }

                // A level with no visible paths gets the ALL entry under PrivilegeDirectory for
                // the connection's suffix; it is added after the existence checks have already
                // run.
                if (userLevel.PrivilegesVisible.Count == 0)
                {
                    userLevel.PrivilegesVisible.Add("cn=ALL,ou=PrivilegeDirectory," + conn.Suffix);
                }

                addReq.Attributes.Add(
                    new DirectoryAttribute(PrivilegePathVisibleAttribute,
                                           userLevel.PrivilegesVisible.ToArray()));
                // The modify attribute is left off the entry when there are no paths, and
                // LDAPEntryToUserLevel reads a missing attribute back as an empty list.
                if(userLevel.PrivilegesModify != null && userLevel.PrivilegesModify.Count>0)
                {
                    addReq.Attributes.Add(
                        new DirectoryAttribute(PrivilegePathModifyAttribute,
                                               userLevel.PrivilegesModify.ToArray()));
                }
                
                SendAddRequest(addReq, conn);

                DoUserLevelCreate(userLevel, StatusOK);
            }
            catch (Exception ex)
            {
                DoUserLevelCreate(userLevel, ex.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(UserLevelsOU);
            }
        }

        /// <summary>
        /// The stored entry is found by UID first and by name second. A rename is sent before the
        /// attribute changes because GetUserLevelDN builds the target DN from the new name, so the
        /// ModifyRequest only finds the entry after it has been renamed.
        /// </summary>
        private void UpdateUserLevel(UserLevel userLevel, LDAPConnection conn)
        {
            UserLevel oldUserLevel = null;
            try
            {
                if (string.IsNullOrEmpty(userLevel.CognexUID))
                {
                    throw new CDSException(CDSException.USER_LEVEL_HAS_NO_VALID_UID);
                }

                CheckUserLevelPrivileges(userLevel.PrivilegesVisible, conn);
                CheckUserLevelPrivileges(userLevel.PrivilegesModify, conn);

                // Each lookup opens its own connection besides conn. The name fallback lets an
                // item whose UID is unknown still match an existing entry that has the same name.
                oldUserLevel = GetUserLevelByID(userLevel.CognexUID) ?? GetUserLevelByName(userLevel.Name);
                if (oldUserLevel == null)
                {
                    // The early return still passes through the finally, so the change time is
                    // stamped twice.
                    AddUserLevel(userLevel, conn);
                    return;
                }

                if (!Equals(userLevel.Name, oldUserLevel.Name))
                {
                    var oldDn = GetUserLevelDN(oldUserLevel, conn);
                    // The parent is kept, so the ModifyDN request only replaces the RDN and leaves
                    // the entry under the same OU.
                    var parentDn = GetParentDN(oldDn);
                    var newRdn = Name + "=" + EscapeDNValue(userLevel.Name);
                    var req = new ModifyDNRequest(oldDn, parentDn, newRdn);
                    SendModifyDNRequest(req, conn);
                }

                var attrMods = new List<DirectoryAttributeModification>();

                if (!Equals(userLevel.LoginTimeout, oldUserLevel.LoginTimeout))
                {
                    attrMods.Add(GetDirectoryAttributeModification(CognexLoginTimeoutAttribute, userLevel.LoginTimeout.ToString(), DirectoryAttributeOperation.Replace));
                }

                // A null list counts as empty, as in AddUserLevel.
                if (!(userLevel.PrivilegesModify ?? new List<string>()).SequenceEqual(oldUserLevel.PrivilegesModify))
                {
                    // A non-empty list replaces the whole attribute; an empty or null one deletes
                    // it. For example, old [A, B] and new [B] give Replace with [B], while old [A]
                    // and new null give Delete. The old lists come from LDAPEntryToUserLevel and
                    // are never null, so SequenceEqual gets a real list.
                    if (userLevel.PrivilegesModify != null && userLevel.PrivilegesModify.Count > 0)
                    {
                        attrMods.Add(GetDirectoryAttributeModification(PrivilegePathModifyAttribute, userLevel.PrivilegesModify.ToArray(), DirectoryAttributeOperation.Replace));
                    }
                    else{
                        attrMods.Add(GetDirectoryAttributeModification(PrivilegePathModifyAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                    }                    
                }
                // Compared in order, so the same paths in a different order still count as a
                // change and are rewritten.
                if (!(userLevel.PrivilegesVisible ?? new List<string>()).SequenceEqual(oldUserLevel.PrivilegesVisible))
                {
                    if(userLevel.PrivilegesVisible != null && userLevel.PrivilegesVisible.Count > 0)
                    {
                        attrMods.Add(GetDirectoryAttributeModification(PrivilegePathVisibleAttribute, userLevel.PrivilegesVisible.ToArray(), DirectoryAttributeOperation.Replace));
                    }
                    else
                    {
                        attrMods.Add(GetDirectoryAttributeModification(PrivilegePathVisibleAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                    }
                    
                }

                // When nothing differs no request is sent, but the change event is still raised
                // with StatusOK.
                if (attrMods.Count > 0)
                {
                    var req = new ModifyRequest(GetUserLevelDN(userLevel, conn), attrMods.ToArray());
                    SendModifyRequest(req, conn);
                }
                DoUserLevelChange(oldUserLevel, userLevel, StatusOK);
            }
            catch (Exception ex)
            {
                DoUserLevelChange(oldUserLevel, userLevel, ex.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(UserLevelsOU);
            }
        }

        /// <summary>
        /// Returns null on zero matches and throws TOO_MANY_RESULTS on more than one rather than
        /// picking one.
        /// </summary>
        private UserLevel SearchSingleUserLevel(string filter, LDAPConnection conn)
        {
            var uls = SearchUserLevels(filter, conn);
            if (uls.Count == 0)
            {
                return null;
            }
            if (uls.Count > 1)
            {
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }
            return uls[0];
        }

        private List<UserLevel> SearchUserLevels(string filter, LDAPConnection conn)
        {
            // OneLevel scope searches only the direct children of the OU, not deeper entries or
            // the OU itself.
            var searchReq = new SearchRequest("ou=UserLevelDirectory," + conn.Suffix, filter,
                                              SearchScope.OneLevel, AllAttributes);
            var searchResponse = SendSearchRequest(searchReq, conn);
            var uls = new List<UserLevel>();
            foreach (SearchResultEntry en in searchResponse.Entries)
            {
                uls.Add(LDAPEntryToUserLevel(en));
            }
            return uls;
        }

        /// <summary>
        /// A missing login timeout reads as 0, and a value that is not an integer makes int.Parse
        /// throw. Missing privilege attributes become empty lists, so callers never receive null
        /// lists.
        /// </summary>
        private UserLevel LDAPEntryToUserLevel(SearchResultEntry entry)
        {
            var name = GetAttributeFirstValue(entry.Attributes[Name]);
            var cognexID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
            var loginTimeoutString = GetAttributeFirstValue(entry.Attributes[CognexLoginTimeoutAttribute]);
            var loginTimeout = loginTimeoutString != null ? int.Parse(loginTimeoutString) : 0;
            var privilegesVisibleAttribute = entry.Attributes[PrivilegePathVisibleAttribute];
            var privilegesVisible = privilegesVisibleAttribute != null ? GetAttributeValues(privilegesVisibleAttribute) : new List<string>();
            var privilegesModifyAttribute = entry.Attributes[PrivilegePathModifyAttribute];
            var privilegesModify = privilegesModifyAttribute != null ? GetAttributeValues(privilegesModifyAttribute) : new List<string>();

            var userLevel = new UserLevel
            {
                Name = name,
                CognexUID = cognexID,
                LoginTimeout = loginTimeout,
                PrivilegesVisible = privilegesVisible,
                PrivilegesModify = privilegesModify
            };
            return userLevel;
        }

        /// <summary>
        /// For example, the name "Ops, Day" gives cn=Ops\, Day,ou=UserLevelDirectory, followed by
        /// the connection suffix.
        /// </summary>
        private string GetUserLevelDN(UserLevel userLevel, LDAPConnection conn)
        {
            return Name + "=" + EscapeDNValue(userLevel.Name) +
                   ",ou=UserLevelDirectory," + conn.Suffix;
        }

        /// <summary>
        /// Replaces the five filter-special characters with their backslash-hex form, so "(x)"
        /// becomes "\28x\29"; all other characters pass through unchanged. A null input returns
        /// null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (value == null)
            {
                return null;
            }
            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                switch (c)
                {
                    case '\\': sb.Append("\\5c"); break;
                    case '*': sb.Append("\\2a"); break;
                    case '(': sb.Append("\\28"); break;
                    case ')': sb.Append("\\29"); break;
                    case '\0': sb.Append("\\00"); break;
                    default: sb.Append(c); break;
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Prefixes a backslash to DN-special characters, to a leading space or '#', and to a
        /// trailing space, and writes NUL as \00. For example, "#A " becomes "\#A\ ". A null or
        /// empty value is returned unchanged.
        /// </summary>
        private static string EscapeDNValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }
            var sb = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                var c = value[i];
                if (c == '\0')
                {
                    sb.Append("\\00");
                    continue;
                }
                if (",+\"\\<>;=".IndexOf(c) >= 0
                    || (i == 0 && (c == ' ' || c == '#'))
                    || (i == value.Length - 1 && c == ' '))
                {
                    sb.Append('\\');
                }
                sb.Append(c);
            }
            return sb.ToString();
        }

        /// <summary>
        /// One existence lookup is made per path, and the first path that is missing stops the loop
        /// with PRIVILEGE_DOES_NOT_EXIST.
        /// </summary>
        private void CheckUserLevelPrivileges(List<string> privileges, LDAPConnection conn)
        {
            // A null list names no path.
            foreach (var privilege in privileges ?? new List<string>())
            {
                if (!CheckObjectExistsByDN(privilege, conn))
                {
                    throw new CDSException(CDSException.PRIVILEGE_DOES_NOT_EXIST);
                }
            }
        }

        /// <summary>
        /// The empty catch keeps a failing handler from replacing the exception that the caller is
        /// about to rethrow or from turning a success into a failure.
        /// </summary>
        private void DoUserLevelCreate(UserLevel userLevel, string status)
        {
            try
            {
                UserLevelCreate?.Invoke(userLevel, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoUserLevelChange(UserLevel oldUserLevel, UserLevel newUserLevel, string status)
        {
            try
            {
                UserLevelChange?.Invoke(oldUserLevel, newUserLevel, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoUserLevelRemove(UserLevel userLevel, string status)
        {
            try
            {
                UserLevelRemove?.Invoke(userLevel, status);
            }
            catch (Exception)
            {
            }
        }

        #region Constants

        /// <summary>
        /// These object classes are written to every entry that AddUserLevel creates.
        /// </summary>
        private static readonly object[] ObjectClasses = { "top", "cognexUserLevel" };

        #endregion
    }
}
