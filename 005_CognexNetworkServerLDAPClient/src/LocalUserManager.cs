/*
 * Manages local user accounts and their permissions in an LDAP directory. Each user is an entry
 * under ou=LocalUserDirectory, and each of its permissions is a child entry named by its
 * cognexUID. Public methods open a root connection, then either search or build Add, Modify,
 * ModifyDN and Delete requests that go through the base-class send helpers. Lookups return
 * LocalUser objects whose permissions come from a second one-level search under each user entry.
 * Add, update and delete record a last-change mark for the local-users directory in finally
 * blocks, so GetLastChange moves even when a write fails. Create, change, delete and
 * password-change events carry StatusOK or the exception message before the exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.Linq;
using System.Text;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.ServiceBase.Internal.Models;
using SolutionConfigurationLib = Cognex.NetworkServer.ServiceBase.Internal.SolutionConfiguration;


namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Public entry point for local-user storage. State lives only in the directory and in the
    /// event subscribers, so each public call is independent apart from the shared last-change
    /// mark.
    /// </summary>
    public class LocalUserManager : ManagerBase, ILocalUsers, IDisposable
    {
        /// <summary>
        /// Object classes given to every new user entry; the added attributes (given name, surname,
        /// login, password, cognexUID) must be allowed by these classes.
        /// </summary>
        private static readonly object[] LocalUserObjectClasses = { "top", "person", "organizationalPerson", "inetorgPerson", "cognexLocalUser" };
        /// <summary>
        /// Object classes for permission entries, which sit one level below their user's entry.
        /// </summary>
        private static readonly object[] PermissionObjectClasses = { "top", "cognexPermission" };
        private const int CacheOperationTimeout = 1000;

        #region ILocalUserManager members
        //-----------------------------------------------------------------------------
        // Dispose
        /// <summary>
        /// Release all allocated resources.
        /// </summary>
        //-----------------------------------------------------------------------------
        public void Dispose()
        {
        }


        /// <summary>
        /// Returns the last-change value kept for LocalUsersOU, which AddLocalUser, UpdateLocalUser
        /// and DeleteLocalUser set in their finally blocks; callers can compare it to tell whether
        /// the user list needs reloading.
        /// </summary>
        public long GetLastChange()
        {
            return GetLastChangeForDirectory(LocalUsersOU);
        }

        //-----------------------------------------------------------------------------
        // GetLocalUserByLogin
        // Gets user by its login.
        // Arguments:
        //    login - login of local user to get
        // Returns:
        //    local user with specified login or null if such local user was not found
        //-----------------------------------------------------------------------------
        public LocalUser GetLocalUserByLogin(string login)
        {
            // The login is filter-escaped, so a login such as "a*" matches only that literal name
            // and not every name starting with "a".
            string filter = "cn=" + EscapeFilterValue(login);
            using (LDAPConnection conn =
                LDAPConnectionFactory.GetRootConnection(false))
            {
                // Returns null when nothing matches and throws TOO_MANY_RESULTS when more than one
                // entry matches, as SearchSingleLocalUser decides.
                return SearchSingleLocalUser(filter, conn);
            }
        }

        /// <summary>
        /// Forwards to DeleteLocalUser unchanged, so it has the same events, last-change update and
        /// exceptions.
        /// </summary>
        public void DeleteLocalUserSL(string id)
        {
            DeleteLocalUser(id);
        }

        //-----------------------------------------------------------------------------
        // GetLocalUserByID
        // Gets user by its ID.
        // Arguments:
        //    id - Id of the local user to get      
        // Returns:
        //    local user with specified id or null if such local user was not found
        //-----------------------------------------------------------------------------
        public LocalUser GetLocalUserByID(string id)
        {
            // Searches by the cognexUID attribute that AddLocalUser assigns as a new GUID, so the
            // id stays the same when the login changes.
            string filter = "cognexUID=" + EscapeFilterValue(id);
            using (LDAPConnection conn =
                LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchSingleLocalUser(filter, conn);
            }
        }

        //-----------------------------------------------------------------------------
        // GetLocalUsers 
        // Gets existing local users (with their permissions).
        // Arguments:
        //    none
        // Returns:
        //    list of existing local users
        //-----------------------------------------------------------------------------
        public List<LocalUser> GetLocalUsers()
        {
            // Matches every entry that has a cn one level under the local-user directory; each
            // result also gets its own permission search, so the cost grows with the number of
            // users.
            string filter = "cn=*";
            using (LDAPConnection conn =
                LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchLocalUsers(filter, conn);
            }
        }

        //-----------------------------------------------------------------------------
        // AddUpdateLocalUsers
        // Changes/add list of local users. Adds local users without CognexUID and modifyes other user. Modifing is
        // possible also with updating permissions.
        // Arguments:
        //    localUsers - local users to update/add
        // Returns:
        //    none
        //------------------------------------------------------------------------------
        public void AddUpdateLocalUsers(List<LocalUser> localUsers)
        {
            using (LDAPConnection conn =
                LDAPConnectionFactory.GetRootConnection(false))
            {
                // Both login lists are read once, before the loop, on the same connection.
                // localUserLogins is kept up to date inside the loop so the count check also
                // covers users added earlier in this batch.
                List<String> logins = GetUserLogins(conn);
                List<String> localUserLogins = GetLocalUserLogins(conn);

                foreach (LocalUser user in localUsers)
                {
                    // Any incoming login that appears in the logins list ends the whole call. This
                    // applies to updates too, not only to new users.
                    if (logins.IndexOf(user.Login) > -1)
                    {
                        throw new CDSException(CDSException.USER_WITH_THAT_NAME_EXISTS);
                    }
                    // A missing CognexUID marks a new user. With one, the entry is treated as an
                    // update of the stored user that has that UID.
                    if (string.IsNullOrEmpty(user.CognexUID))
                    {
                        // Example: with a maximum of 10 and 9 stored users, a batch holding two
                        // new users adds the first (count becomes 10) and throws on the second;
                        // the first stays stored, because each user is written as it is reached.
                        if (localUserLogins.Count == SolutionConfigurationLib.MAX_LOCAL_USER_COUNT)
                        {
                            throw new CDSException(CDSException.LOCAL_USER_MAX_COUNT_EXCEEDED);
                        }

                        AddLocalUser(user, conn);
                        localUserLogins.Add(user.Login);
                    }
                    else
                    {
                        // Clearing the password makes UpdateLocalUser skip the password attribute,
                        // so a batch update never overwrites stored passwords; only SetPassword
                        // changes them.
                        user.Password = string.Empty;
                        UpdateLocalUser(user, conn);
                    }
                }
            }
        }

        //-----------------------------------------------------------------------------
        // DeleteLocalUser 
        // Deletes local user with specifie id.
        // Arguments:
        //    id - id of local user to delete
        // Returns:
        //    none
        //-----------------------------------------------------------------------------
        public void DeleteLocalUser(string id)
        {
            // Declared outside the try so the catch can pass it to the remove event; it is still
            // null there if the search failed or found nothing.
            LocalUser localUserToRemove = null;
            try
            {
                using (LDAPConnection conn =
                    LDAPConnectionFactory.GetRootConnection(false))
                {
                    try
                    {
                        // The user is found by UID first because the entry's DN is built from its
                        // login, not from its UID.
                        string filter = "cognexUID=" + EscapeFilterValue(id);
                        localUserToRemove = SearchSingleLocalUser(filter, conn);
                        if (localUserToRemove == null)
                        {
                            // When no user has the id, ENTRY_TO_DELETE_NOT_FOUND is thrown; the
                            // finally still sets the last-change mark, and the remove event gets a
                            // null user with the error message.
                            throw new CDSException(CDSException.ENTRY_TO_DELETE_NOT_FOUND);
                        }

                        // Only the user entry is named here; the permission entries below it are
                        // not deleted one by one first.
                        DeleteRequest req =
                            new DeleteRequest(
                                GetLocalUserDN(localUserToRemove.Login, conn));
                        SendDeleteRequest(req, conn);
                    }
                    finally
                    {
                        SetLastChangeForDirectory(LocalUsersOU);
                    }
                }
                // The success event runs only after the connection has been disposed and the
                // last-change mark set.
                DoLocalUserRemove(localUserToRemove, StatusOK);
            }
            catch (Exception e)
            {
                DoLocalUserRemove(localUserToRemove, e.Message);
                throw;
            }
        }

        //-----------------------------------------------------------------------------
        // SetLocalUserPassword 
        // Changes password for local user of specified login.
        // Arguments:
        //    userCredentials - credentials specifying user for which to change
        // password and the new password that is to be applied
        // Returns:
        //    none
        //-----------------------------------------------------------------------------
        public void SetPassword(UserCredentials userCredentials)
        {
            try
            {
                string filter = "cn=" + EscapeFilterValue(userCredentials.Login);
                using (LDAPConnection conn =
                    LDAPConnectionFactory.GetRootConnection(false))
                {
                    // The user is loaded with its stored permissions, so UpdateLocalUser finds no
                    // permission to remove, and each UpdatePermission returns early because
                    // nothing changed.
                    LocalUser user = SearchSingleLocalUser(filter, conn);
                    // A non-empty password is the only field that differs from the stored copy, so
                    // the modify request carries just a password Replace. With an empty password,
                    // UpdateLocalUser sends no modify request at all.
                    user.Password = userCredentials.Password;
                    UpdateLocalUser(user, conn);
                }
                DoLocalUserPasswordChange(userCredentials.Login, StatusOK);
            }
            catch (Exception e)
            {
                DoLocalUserPasswordChange(userCredentials.Login, e.Message);
                throw;
            }
        }
        /// <summary>
        /// Subscribers receive either StatusOK or the message of the exception that ended the
        /// operation. Exceptions thrown by handlers are swallowed by the Do* helpers, so a handler
        /// cannot change the outcome.
        /// </summary>
        public event AddLocalUserDelegate LocalUserCreate;
        public event UpdateLocalUserDelegate LocalUserChange;
        public event DeleteLocalUserDelegate LocalUserRemove;
        public event SetLocalUserPasswordDelegate LocalUserPasswordChange;

        #endregion
        
        #region Cache

        private void UpdateCache()
        {
        }

        #endregion
        
        #region Private methods

        /// <summary>
        /// Writes a new user entry and then one child entry per permission. The event and
        /// last-change updates happen whether this succeeds or fails.
        /// </summary>
        private void AddLocalUser(LocalUser localUser, LDAPConnection conn)
        {
            try
            {
                // The UID is set on the caller's object before the request is sent, so the caller
                // sees the new id once the call returns, and also when the add fails.
                localUser.CognexUID = Guid.NewGuid().ToString();

                // The DN is built from the login, e.g. login "op1" becomes
                // cn=op1,ou=LocalUserDirectory,<suffix>; the attributes are added one by one
                // below.
                AddRequest addUserReq = new AddRequest(GetLocalUserDN(localUser.Login, conn), new DirectoryAttribute[] { });
                addUserReq.Attributes.Add(new DirectoryAttribute(ObjectClass, LocalUserObjectClasses));
                addUserReq.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, localUser.CognexUID));
                if (!string.IsNullOrEmpty(localUser.GivenName))
                {
                    addUserReq.Attributes.Add(new DirectoryAttribute(UserGivenNameAttribute, localUser.GivenName));
                }
                // The surname falls back to the login when it is empty, e.g. login "op1" with no
                // surname stores sn "op1". UpdateLocalUser applies the same rule.
                addUserReq.Attributes.Add(new DirectoryAttribute(UserSurnameAttribute, (string.IsNullOrEmpty(localUser.Surname)) ? localUser.Login : localUser.Surname));
                addUserReq.Attributes.Add(new DirectoryAttribute(UserLoginAttribute, localUser.Login));
                // A null password is stored as an empty string so the attribute is always present
                // on the new entry.
                addUserReq.Attributes.Add(new DirectoryAttribute(LocalUserPasswordAttribute, localUser.Password ?? ""));
                SendAddRequest(addUserReq, conn);

                // Permissions are added only after the user entry exists, because their DNs are
                // children of it. The duplicate entity check in AddUpdatePermissions is not
                // applied on this path.
                if (localUser.Permissions != null)
                {
                    foreach (CognexPermission permission in localUser.Permissions)
                    {
                        AddPermission(localUser.Login, permission, conn);
                    }
                }
                DoLocalUserCreate(localUser, StatusOK);
            }
            catch (Exception e)
            {
                DoLocalUserCreate(localUser, e.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(LocalUsersOU);
            }
        }

        /// <summary>
        /// Brings a stored user in line with localUser in three steps: rename the entry if the
        /// login changed, modify the changed attributes, then sync the permission child entries.
        /// Each step uses the new login.
        /// </summary>
        private void UpdateLocalUser(LocalUser localUser, LDAPConnection conn)
        {
            LocalUser originalLocalUser = null;

            try
            {
                // An update needs the existing UID to find the stored user; without it, or when no
                // user has it, 1015 is thrown.
                if (string.IsNullOrEmpty(localUser.CognexUID))
                {
                    throw new CDSException(CDSException.USER_HAS_NO_VALID_UID);
                }

                // The stored copy comes from GetLocalUserByID, which opens its own root connection
                // instead of using conn.
                originalLocalUser = GetLocalUserByID(localUser.CognexUID);
                if (originalLocalUser == null)
                {
                    throw new CDSException(CDSException.USER_HAS_NO_VALID_UID);
                }

                // The rename must come before the attribute modify and the permission requests,
                // because from here on every DN is built from localUser.Login. With the old login
                // those DNs would no longer exist.
                if (!Equals(localUser.Login, originalLocalUser.Login))
                {
                    string oldDN = GetLocalUserDN(originalLocalUser.Login, conn);
                    // The entry stays in the same parent; only its relative name changes, e.g.
                    // cn=op1 becomes cn=op2.
                    string parentDN = GetParentDN(oldDN);
                    string newRelativeName = "cn=" + EscapeDNValue(localUser.Login);

                    ModifyDNRequest modifyRelDNReq = new ModifyDNRequest(oldDN, parentDN, newRelativeName);
                    SendModifyDNRequest(modifyRelDNReq, conn);
                }

                List<DirectoryAttributeModification> updateAttributes = new List<DirectoryAttributeModification>();

                // Given name cases: new empty and old set sends a Delete; new set and different
                // sends a Replace; both empty, or equal, sends nothing.
                if (string.IsNullOrEmpty(localUser.GivenName) &&
                    !string.IsNullOrEmpty(originalLocalUser.GivenName))
                {
                    updateAttributes.Add(GetDirectoryAttributeModification(
                        UserGivenNameAttribute, string.Empty,
                        DirectoryAttributeOperation.Delete));
                }
                else if (!string.IsNullOrEmpty(localUser.GivenName) &&
                    !Equals(localUser.GivenName, originalLocalUser.GivenName))
                {
                    updateAttributes.Add(GetDirectoryAttributeModification(
                        UserGivenNameAttribute, localUser.GivenName,
                        DirectoryAttributeOperation.Replace));
                }

                // The caller's object is changed here, so the event and the caller see the surname
                // defaulted to the login.
                if (string.IsNullOrEmpty(localUser.Surname))
                {
                    localUser.Surname = localUser.Login;
                }

                if (!Equals(localUser.Surname, originalLocalUser.Surname))
                {
                    updateAttributes.Add(GetDirectoryAttributeModification(UserSurnameAttribute,
                        localUser.Surname, DirectoryAttributeOperation.Replace));
                }

                // An empty password means "keep the stored one". AddUpdateLocalUsers relies on
                // this by clearing the password before it calls here.
                if (!string.IsNullOrEmpty(localUser.Password))
                {
                    updateAttributes.Add(GetDirectoryAttributeModification(
                        LocalUserPasswordAttribute, localUser.Password,
                        DirectoryAttributeOperation.Replace));
                }

                // No modify request is sent when nothing changed, so a pure rename or a
                // permission-only change sends no ModifyRequest.
                if (updateAttributes.Count > 0)
                {
                    ModifyRequest modifyAttrReq = new ModifyRequest(GetLocalUserDN(localUser.Login, conn),
                        updateAttributes.ToArray());
                    SendModifyRequest(modifyAttrReq, conn);
                }

                // A stored permission is removed when no permission in the new list has its
                // CognexUID. New permissions have no CognexUID yet, so they never match a stored
                // one. Removals are sent before any adds or updates. A null list counts as empty,
                // as in AddLocalUser.
                if (localUser.Permissions == null)
                {
                    localUser.Permissions = new List<CognexPermission>();
                }
                // Example: stored permissions have UIDs A and B; the new list holds B and one
                // permission without a UID. A is removed, B goes to UpdatePermission, and the
                // UID-less one is added.
                List<CognexPermission> permissionsToRemove =
                    originalLocalUser.Permissions.FindAll(
                        originalPermission => localUser.Permissions.FindIndex(
                            newPermission => Equals(
                                originalPermission.CognexUID,
                                newPermission.CognexUID)) == -1);

                foreach (CognexPermission permission in permissionsToRemove)
                {
                    RemovePermission(localUser.Login, permission, conn);
                }

                // The duplicate entity check inside AddUpdatePermissions runs after the removals
                // above have already been sent.
                AddUpdatePermissions(localUser.Login, localUser.Permissions, conn);

                // The event gets both the stored state and the new state, so subscribers can
                // compare them.
                DoLocalUserChange(originalLocalUser, localUser, StatusOK);
            }
            catch (Exception e)
            {
                DoLocalUserChange(originalLocalUser, localUser, e.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(LocalUsersOU);
            }
        }

        /// <summary>
        /// Dispatches each permission to add or update by whether it has a UID, after rejecting
        /// lists where two permissions share an EntityRef.
        /// </summary>
        private void AddUpdatePermissions(string userLogin, List<CognexPermission> permissions, LDAPConnection conn)
        {
            // Grouping by EntityRef and skipping the first item of each group leaves only the
            // extras. Example: refs X, Y, X leave one extra X, so the call throws before any
            // request is sent.
            if (permissions.GroupBy(p => p.EntityRef).SelectMany(grp => grp.Skip(1)).Count() > 0)
            {
                throw new CDSException(CDSException.DUPLICATE_ENTITY_REFERENCES);
            }

            foreach (CognexPermission permission in permissions)
            {
                if (string.IsNullOrEmpty(permission.CognexUID))
                {
                    AddPermission(userLogin, permission, conn);
                }
                else
                {
                    UpdatePermission(userLogin, permission, conn);
                }
            }
        }

        /// <summary>
        /// Both references are checked before the UID is assigned, so a rejected permission keeps
        /// an empty UID.
        /// </summary>
        private void AddPermission(string localUserLogin, CognexPermission permission, LDAPConnection conn)
        {
            CheckUserLevelRef(permission.UserLevelRef, conn);
            CheckEntityRef(permission.EntityRef, conn);

            // The UID becomes both an attribute and the relative DN of the entry, so
            // GetPermissionDN depends on it being set first.
            permission.CognexUID = Guid.NewGuid().ToString();

            AddRequest addReq = new AddRequest(GetPermissionDN(localUserLogin, permission, conn),
                new DirectoryAttribute[] { });

            addReq.Attributes.Add(new DirectoryAttribute(ObjectClass, PermissionObjectClasses));
            addReq.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, permission.CognexUID));
            addReq.Attributes.Add(new DirectoryAttribute(PermissionUserLevelRefAttribute, permission.UserLevelRef));
            addReq.Attributes.Add(new DirectoryAttribute(PermissionEntityRefAttribute, permission.EntityRef));

            SendAddRequest(addReq, conn);
        }

        /// <summary>
        /// Modifies only the reference attributes that differ from the stored permission, and
        /// checks only the ones that changed.
        /// </summary>
        private void UpdatePermission(string localUserLogin, CognexPermission permission, LDAPConnection conn)
        {
            if (string.IsNullOrEmpty(permission.CognexUID))
            {
                throw new CDSException(CDSException.PERMISSION_HAS_NO_VALID_UID);
            }

            // The search is scoped one level under the user's entry, so a UID that belongs to
            // another user's permission is reported as PERMISSION_NOT_FOUND.
            CognexPermission oldPermission =
                GetPermissionByCognexUID(localUserLogin, permission.CognexUID, conn);

            if (oldPermission == null)
            {
                throw new CDSException(CDSException.PERMISSION_NOT_FOUND);
            }

            List<DirectoryAttributeModification> updateAttributes = new List<DirectoryAttributeModification>();

            if (!Equals(permission.UserLevelRef, oldPermission.UserLevelRef))
            {
                CheckUserLevelRef(permission.UserLevelRef, conn);
                updateAttributes.Add(GetDirectoryAttributeModification(
                    PermissionUserLevelRefAttribute, permission.UserLevelRef,
                    DirectoryAttributeOperation.Replace));
            }

            if (!Equals(permission.EntityRef, oldPermission.EntityRef))
            {
                CheckEntityRef(permission.EntityRef, conn);
                updateAttributes.Add(GetDirectoryAttributeModification(
                    PermissionEntityRefAttribute, permission.EntityRef,
                    DirectoryAttributeOperation.Replace));
            }

            // Returning early avoids sending an empty ModifyRequest when the permission is
            // unchanged.
            if (updateAttributes.Count == 0)
            {
                return;
            }

            ModifyRequest modifyReq =
                new ModifyRequest(GetPermissionDN(localUserLogin, permission, conn),
                    updateAttributes.ToArray());

            SendModifyRequest(modifyReq, conn);
        }

        private void RemovePermission(string localUserLogin, CognexPermission permission, LDAPConnection conn)
        {
            // The DN is built from the permission's UID, so a permission read from the directory
            // (as in UpdateLocalUser) can be removed without another search.
            DeleteRequest req =
                new DeleteRequest(GetPermissionDN(localUserLogin, permission, conn));
            SendDeleteRequest(req, conn);
        }

        private CognexPermission GetPermissionByCognexUID(string localUserLogin, string uid, LDAPConnection conn)
        {
            string filter = "cognexUID=" + EscapeFilterValue(uid);
            return SearchSinglePermission(filter, localUserLogin, conn);
        }

        /// <summary>
        /// "cognexUID=*" matches every child entry of the user that has a cognexUID, which are the
        /// permission entries this class writes.
        /// </summary>
        private List<CognexPermission> GetPermissions(LocalUser localUser, LDAPConnection conn)
        {
            string filter = "cognexUID=*";
            return SearchPermissions(filter, localUser.Login, conn);
        }

        /// <summary>
        /// Distinguishes none (null), exactly one (the user) and several (TOO_MANY_RESULTS). The
        /// GetLocalUserBy* methods rely on this to treat a match by login or UID as unique.
        /// </summary>
        private LocalUser SearchSingleLocalUser(string filter, LDAPConnection conn)
        {
            List<LocalUser> users = SearchLocalUsers(filter, conn);
            if (users.Count == 0)
            {
                return null;
            }
            else if (users.Count > 1)
            {
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }
            else
            {
                return users[0];
            }
        }

        private List<LocalUser> SearchLocalUsers(string filter, LDAPConnection conn)
        {
            // The search base is built from the literal directory name and conn.Suffix, the same
            // way GetLocalUserDN builds it.
            string ldapLocalUserDir = "ou=LocalUserDirectory," + conn.Suffix;
            List<LocalUser> localUsers = new List<LocalUser>();
            SearchRequest searchReq = new SearchRequest(ldapLocalUserDir, filter, SearchScope.OneLevel, AllAttributes);
            SearchResponse searchRes = SendSearchRequest(searchReq, conn);

            foreach (SearchResultEntry usrEntry in searchRes.Entries)
            {
                LocalUser user = LDAPEntryToLocalUser(usrEntry);
                // Permissions are loaded with a separate one-level search under each found user on
                // the same connection.
                user.Permissions = GetPermissions(user, conn);
                localUsers.Add(user);
            }

            // The result is sorted with the default comparer for LocalUser, so callers get a
            // stable order rather than the directory's return order.
            return new List<LocalUser>(localUsers.OrderBy(user => user));
        }

        /// <summary>
        /// Same none, one or many rule as SearchSingleLocalUser, applied to permissions under one
        /// user.
        /// </summary>
        private CognexPermission SearchSinglePermission(string filter, string localUserLogin, LDAPConnection conn)
        {
            List<CognexPermission> permissions = SearchPermissions(filter, localUserLogin, conn);
            if (permissions.Count == 0)
            {
                return null;
            }
            else if (permissions.Count > 1)
            {
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }
            else
            {
                return permissions[0];
            }
        }

        private List<CognexPermission> SearchPermissions(string filter, string localUserLogin, LDAPConnection conn)
        {
            // The base DN is the user's entry and the scope is OneLevel, so only that user's
            // direct children are returned.
            SearchRequest searchReq = new SearchRequest(
                GetLocalUserDN(localUserLogin, conn), filter,
                SearchScope.OneLevel, AllAttributes);

            SearchResponse searchRes = SendSearchRequest(searchReq, conn);

            List<CognexPermission> result = new List<CognexPermission>();
            foreach (SearchResultEntry permEntry in searchRes.Entries)
            {
                result.Add(LDAPEntryToPermission(permEntry));
            }
            return result;
        }

        /// <summary>
        /// Maps the first value of each attribute. The password is always returned empty and
        /// Permissions is left unset; SearchLocalUsers fills it in.
        /// </summary>
        private LocalUser LDAPEntryToLocalUser(SearchResultEntry entry)
        {
            string login = GetAttributeFirstValue(entry.Attributes[UserLoginAttribute]);
            string givenName = GetAttributeFirstValue(entry.Attributes[UserGivenNameAttribute]);
            string surname = GetAttributeFirstValue(entry.Attributes[UserSurnameAttribute]);
            string cognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);

            LocalUser localuser = new LocalUser()
            {
                Surname = surname,
                GivenName = givenName,
                Login = login,
                Password = string.Empty,
                CognexUID = cognexUID
            };

            return localuser;
        }

        /// <summary>
        /// Maps a permission entry into a CognexPermission using the first value of each attribute.
        /// </summary>
        private CognexPermission LDAPEntryToPermission(SearchResultEntry entry)
        {
            string userLevelRef = GetAttributeFirstValue(entry.Attributes[PermissionUserLevelRefAttribute]);
            string entityRef = GetAttributeFirstValue(entry.Attributes[PermissionEntityRefAttribute]);
            string cognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);

            CognexPermission result = new CognexPermission()
            {
                EntityRef = entityRef,
                UserLevelRef = userLevelRef,
                CognexUID = cognexUID
            };

            return result;
        }

        private string GetLocalUserDN(string localUserLogin, LDAPConnection conn)
        {
            return "cn=" + EscapeDNValue(localUserLogin) + ",ou=LocalUserDirectory," + conn.Suffix;
        }

        /// <summary>
        /// Example: UID "u1" under login "op1" gives
        /// cognexUID=u1,cn=op1,ou=LocalUserDirectory,&lt;suffix&gt;. Both parts are DN-escaped.
        /// </summary>
        private string GetPermissionDN(string localUserLogin, CognexPermission permission, LDAPConnection conn)
        {
            return
                "cognexUID=" + EscapeDNValue(permission.CognexUID) + "," +
                GetLocalUserDN(localUserLogin, conn);
        }

        /// <summary>
        /// A user level reference is valid only if a UserLevelsOU entry has that cognexUID; a null
        /// DN counts as not found.
        /// </summary>
        private void CheckUserLevelRef(string userLevelRef, LDAPConnection conn)
        {
            if (GetDNForCognexUID(userLevelRef, UserLevelsOU, conn) == null)
            {
                throw new CDSException(CDSException.INVALID_USER_LEVEL_REFERENCE);
            }
        }

        /// <summary>
        /// An entity reference is valid if it names a device, or a product that has the Permissions
        /// feature. The device lookup runs first, and the product lookup runs only when the device
        /// lookup returns null.
        /// </summary>
        private void CheckEntityRef(string entityRef, LDAPConnection conn)
        {
            // The product filter requires both the UID and cognexSupportedFeature=Permissions, so
            // a product without that feature is rejected.
            string productsFilter = "(&(cognexUID=" + EscapeFilterValue(entityRef) + ")(cognexSupportedFeature=Permissions))";

            if (GetDNForCognexUID(entityRef, DevicesOU, conn) == null
                &&
                GetDNForCognexUIDFiltered(entityRef, ProductsOU, productsFilter, conn) == null)
            {
                throw new CDSException(CDSException.INVALID_ENTITY_REFERENCE);
            }
        }

        /// <summary>
        /// Escapes a value for use inside a DN as specified in RFC 4514; null and empty values are
        /// returned unchanged.
        /// </summary>
        private static string EscapeDNValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    // These special characters get a backslash prefix, e.g. "a,b" becomes "a\,b",
                    // so a comma in a login cannot split the DN.
                    case ',': case '+': case '"': case '\\': case '<': case '>': case ';': case '=':
                        escaped.Append('\\').Append(ch); break;
                    // A NUL character is written as its hex escape "\00".
                    case '\0': escaped.Append("\\00"); break;
                    default:
                        // A space is escaped only at the first or last position, and '#' only at
                        // the first. Example: " x " becomes "\ x\ ", while "a b" stays unchanged.
                        if ((ch == ' ' && (i == 0 || i == value.Length - 1)) || (ch == '#' && i == 0))
                        {
                            escaped.Append('\\');
                        }
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Escapes a value for use in a search filter as specified in RFC 4515, writing special
        /// characters as backslash plus two hex digits.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            StringBuilder escaped = new StringBuilder(value.Length);
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\': escaped.Append("\\5c"); break;
                    // Escaping '*' keeps a value from acting as a wildcard, e.g. "op*" becomes
                    // "op\2a" and matches only that literal name.
                    case '*': escaped.Append("\\2a"); break;
                    case '(': escaped.Append("\\28"); break;
                    case ')': escaped.Append("\\29"); break;
                    case '\0': escaped.Append("\\00"); break;
                    default: escaped.Append(ch); break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Raises LocalUserCreate if anyone subscribes. Handler exceptions are dropped so the add's
        /// own result or exception is what reaches the caller.
        /// </summary>
        private void DoLocalUserCreate(LocalUser localUser, string status)
        {
            try
            {
                LocalUserCreate?.Invoke(localUser, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises LocalUserChange with the old and new user. The old user is null if the failure
        /// came before the stored copy was read.
        /// </summary>
        private void DoLocalUserChange(LocalUser oldLocalUser, LocalUser newLocalUser, string status)
        {
            try
            {
                LocalUserChange?.Invoke(oldLocalUser, newLocalUser, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises LocalUserRemove. The user can be null when the delete failed before the user was
        /// found.
        /// </summary>
        private void DoLocalUserRemove(LocalUser localUser, string status)
        {
            try
            {
                LocalUserRemove?.Invoke(localUser, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Raises LocalUserPasswordChange with only the login, so subscribers never receive the new
        /// password.
        /// </summary>
        private void DoLocalUserPasswordChange(string localUserName, string status)
        {
            try
            {
                LocalUserPasswordChange?.Invoke(localUserName, status);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
