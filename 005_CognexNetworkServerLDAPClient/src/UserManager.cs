/*
 * Manages user entries and their permission child entries under ou=UserDirectory in an LDAP
 * directory through System.DirectoryServices.Protocols. Public calls open a root connection from
 * LDAPConnectionFactory, or the user's own bound connection for a self-service password change,
 * and go through a shared search, add and update path. Every value placed in a filter or DN first
 * passes through the two escaping helpers. A permission lives as a child entry named by its own
 * GUID under the user's DN, so a user must be created or renamed before its permissions are
 * written. Each write stamps the UsersOU change marker in a finally block and raises a create,
 * change, remove or password event carrying StatusOK or the exception message, with the password
 * blanked and handler exceptions swallowed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices.Protocols;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using System.Diagnostics;
using Cognex.NetworkServer.ServiceBase.Internal;
using System.Globalization;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Keeps no per-call state in fields: each public method opens and disposes its own connection,
    /// and the only instance members are the four notification events.
    /// </summary>
    public class UserManager : ManagerBase, IDisposable, Cognex.NetworkServer.ServiceBase.Internal.IUsers
    {
        /// <summary>
        /// objectClass values sent with every user AddRequest; the directory schema must define
        /// each listed class or the server rejects the add.
        /// </summary>
        private static readonly object[] UserObjectClasses = new object[]
        {
            "top",
            "person",
            "organizationalPerson",
            "inetorgPerson",
            "cognexUser"
        };

        /// <summary>
        /// objectClass values for the permission child entries that AddPermission creates under a
        /// user's DN.
        /// </summary>
        private static readonly object[] PermissionObjectClasses = new object[]
        {
            "top",
            "cognexPermission"
        };

        /// <summary>
        /// Attributes requested by GetPasswordState. They are listed by name because operational
        /// attributes are not returned by a plain all-attributes request.
        /// </summary>
        private static readonly string[] PasswordPolicyAttributes = new string[]
        {
            "pwdChangedTime",
            "pwdAccountLockedTime",
            "pwdExpirationWarned",
            "pwdFailureTime",
            "pwdGraceUseTime",
            "pwdReset"
        };

        // From pwpolicy.conf
        // 000001010000Z or 200001010000Z can be used to configure the account as locked, while 20061231000000Z, for instance, is unlocking the account.
        private const string PwdAccountLocked = "000001010000Z";

        /// <summary>
        /// Serves both as the LDAP paged-results size in SearchUsers and as the client-side page
        /// length. For example, 250 users give pages 0, 1 and 2 of 100, 100 and 50 entries.
        /// </summary>
        private const int UserSearchPageSize = 100;

        private const int CacheOperationTimeout = 1000;


        #region Members

        public void Dispose()
        {
        }

        /// <summary>
        /// AddUser, UpdateUser and DeleteUser stamp this marker in finally blocks, so it moves even
        /// when the write itself failed.
        /// </summary>
        public long GetLastChange()
        {
            return GetLastChangeForDirectory(UsersOU);
        }

        #endregion

        #region Events

        /// <summary>
        /// Each event fires once per add, update, delete or password call with StatusOK or the
        /// exception message; exceptions thrown by handlers are dropped by the Do* wrappers.
        /// </summary>
        public event AddUserDelegate UserCreate;
        public event UpdateUserDelegate UserChange;
        public event DeleteUserDelegate UserRemove;
        public event SetPasswordDelegate PasswordChange;

        #endregion

        /// <summary>
        /// The login goes through EscapeDNValue so a comma or plus inside it cannot split the RDN;
        /// "a,b" becomes "cn=a\,b,ou=UserDirectory," followed by the suffix. The suffix is appended
        /// unescaped.
        /// </summary>
        public static string GetUserDN(string userLogin, string suffix)
        {
            return "cn=" + EscapeDNValue(userLogin) + ",ou=UserDirectory," + suffix;
        }

        /// <summary>
        /// Returns null when no entry matches; more than one match throws TOO_MANY_RESULTS. The
        /// returned user has its permissions filled in.
        /// </summary>
        public User GetUserByLogin(string login)
        {
            var filter = "cn=" + EscapeFilterValue(login);

            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchSingleUser(filter, conn);
            }
        }

        public void DeleteUserSL(string id)
        {
            DeleteUser(id);
        }
        
        /// <summary>
        /// Opens its own root connection, even when UpdateUser calls it while already holding a
        /// connection.
        /// </summary>
        public User GetUserByID(string id)
        {
            var filter = "cognexUID=" + EscapeFilterValue(id);

            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchSingleUser(filter, conn);
            }
        }

        /// <summary>
        /// With OneLevel scope, "cn=*" matches every direct child of the user OU that has a cn, so
        /// permission entries one level deeper are not returned as users.
        /// </summary>
        public List<User> GetUsers()
        {
            var filter = "cn=*";

            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                return SearchUsers(filter, conn);
            }
        }

        /// <summary>
        /// Retrieve a page of users from the server. A page is 100 users.
        /// </summary>
        /// <param name="page">Page number on the server. Pages start at 0</param>
        /// <returns>Users in the page</returns>
        public List<User> GetUsersPage(int page)
        {
            var filter = "cn=*";

            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                // Fetches and sorts every user, permissions included, and then slices locally, so
                // the page number is an index into the sorted list and not a server cookie.
                var allUsers = SearchUsers(filter, conn);
                // With 250 users, page 2 gives GetRange(200, Math.Min(100, 50)), which is 50
                // users. Page 3 gives a count of -50 and a negative page gives a negative index;
                // in both cases GetRange throws ArgumentOutOfRangeException.
                return allUsers.GetRange(page * UserSearchPageSize, Math.Min(UserSearchPageSize, allUsers.Count - page * UserSearchPageSize));
            }
        }

        public int GetUsersPageCount()
        {
            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                var filter = "cn=*";

                // Runs an unpaged search with a null attribute list, so each entry comes back with
                // all user attributes even though only the count is used.
                var req = new SearchRequest(
                    "ou=UserDirectory," + conn.Suffix,
                    filter,
                    SearchScope.OneLevel,
                    (string[])null);

                var response = SendSearchRequest(req, conn);
                // Ceiling division: 0 entries give 0 pages, 100 give 1 and 101 give 2.
                return response.Entries.Count == 0 ? 0 : (response.Entries.Count - 1)/UserSearchPageSize + 1;
            }
        }


        /// <summary>
        /// Processes the list in order with no rollback, so users written before a throwing entry
        /// stay written.
        /// </summary>
        public void AddUpdateUsers(List<User> users)
        {
            using (var rootConn = LDAPConnectionFactory.GetRootConnection(false))
            {
                List<string> existingLogins = GetLocalUserLogins(rootConn);

                foreach (User user in users)
                {
                    // A login found in the list from GetLocalUserLogins aborts the rest of the
                    // batch with LOCAL_USER_WITH_THAT_NAME_EXISTS.
                    if (existingLogins.IndexOf(user.Login) > -1)
                    {
                        throw new CDSException(CDSException.LOCAL_USER_WITH_THAT_NAME_EXISTS);
                    }

                    // An empty UID means a new user; AddUser then assigns a fresh GUID to the
                    // object.
                    if (string.IsNullOrEmpty(user.CognexUID))
                    {
                        AddUser(user, rootConn);
                    }
                    else
                    {
                        // Blanking the password makes UpdateUser skip its userPassword
                        // replacement, so a batch update never changes a password. This also
                        // mutates the caller's User.
                        user.Password = string.Empty;
                        UpdateUser(user, rootConn);
                    }
                }
            }
        }

        /// <summary>
        /// The lookup by UID is needed because the DN is built from the login, not from the ID.
        /// </summary>
        public void DeleteUser(string id)
        {
            User user = null;
            try
            {
                using (var conn = LDAPConnectionFactory.GetRootConnection(false))
                {
                    try
                    {
                        // 1. Find the user by ID so we can take the login for deleting the entry's DN
                        var idFilter = "cognexUID=" + EscapeFilterValue(id);
                        user = SearchSingleUser(idFilter, conn);
                        if (user == null)
                        {
                            throw new CDSException(CDSException.ENTRY_TO_DELETE_NOT_FOUND);
                        }

                        string dn = GetUserDN(user.Login, conn.Suffix);
                        var request = new DeleteRequest(dn);
                        SendDeleteRequest(request, conn);
                    }
                    finally
                    {
                        // Stamped whether the delete succeeded or threw.
                        SetLastChangeForDirectory(UsersOU);
                    }
                }

                // Runs after the using block, so the connection is already disposed when the
                // handlers run.
                DoUserRemove(user, StatusOK);
            }
            catch (Exception e)
            {
                // user is still null here if the lookup threw before assignment or found nothing.
                DoUserRemove(user, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Administrative path: it uses the root connection and does not check the old password.
        /// </summary>
        public void SetPassword(UserCredentials userCredentials)
        {
            try
            {
                var filter = "cn=" + EscapeFilterValue(userCredentials.Login);
            
                using (var conn = LDAPConnectionFactory.GetRootConnection(false))
                {
                    User user = SearchSingleUser(filter, conn);

                    // Returning here skips DoPasswordChange, so no event is raised for a
                    // remote-authenticated user.
                    if (!string.IsNullOrEmpty(user.RemoteAuthUser))
                    {
                        // users using remote-authentication cannot set their passwords
                        return;
                    }
                    user.RequirePasswordReset = false;
                    user.Password = userCredentials.Password;
                    // An empty new password leaves userPassword untouched, because UpdateUser only
                    // replaces a non-empty password, but the reset flag is still cleared.
                    UpdateUser(user, conn);
                }

                DoPasswordChange(userCredentials.Login, StatusOK);
            }
            catch (Exception e)
            {
                DoPasswordChange(userCredentials.Login, e.Message);
                throw;
            }
        }

        public void SetUserPassword(UserCredentials userCredentials, string newPassword)
        {
            try
            {
                var filter = "cn=" + EscapeFilterValue(userCredentials.Login);

                // Must use new connection as user's own credentials because of host-based access controls
                using (var conn = LDAPConnectionFactory.GetConnection(
                    GetUserDN(userCredentials.Login, LDAPConnectionFactory.Config.Suffix),
                                userCredentials.Password, 
                                false))
                {
                    User user = SearchSingleUser(filter, conn);

                    if (!string.IsNullOrEmpty(user.RemoteAuthUser))
                    {
                        // users using remote-authentication cannot set their passwords
                        return;
                    }
                    user.RequirePasswordReset = false;
                    user.Password = newPassword;
                    // UpdateUser looks up the old entry through GetUserByID on a separate root
                    // connection; only the rename and modify requests go over the user's own
                    // connection.
                    UpdateUser(user, conn);
                }

                DoPasswordChange(userCredentials.Login, StatusOK);
            }
            catch (DirectoryOperationException e)
            {
                // These exceptions come from SLAPD running the password policy
                if (e.Response.ErrorMessage.Contains("too young"))
                {
                    // On the two mapped cases the original exception is replaced and no
                    // DoPasswordChange event is raised.
                    throw new CDSException(CDSException.PASSWORD_TOO_YOUNG);
                }
                if (e.Response.ErrorMessage.Contains("in history") || e.Response.ErrorMessage.Contains("not being changed"))
                {
                    throw new CDSException(CDSException.PASSWORD_IN_HISTORY);
                }
                
                // Directory errors whose message matches neither pattern are reported and rethrown
                // unchanged.
                DoPasswordChange(userCredentials.Login, e.Message);
                throw;
            }
            catch (Exception e)
            {
                DoPasswordChange(userCredentials.Login, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Absent single-valued attributes map to 1900-01-01 UTC. FailureTime is null when no
        /// failures are stored, otherwise it has one entry per stored time (slapd writes these with
        /// microseconds). ParseExact throws FormatException for any other value not in
        /// GeneralizedTimeFormat.
        /// </summary>
        public UserPasswordState GetPasswordState(string login)
        {
            DateTime defaultDateTime = new DateTime(1900, 01, 01, 0, 0, 0, DateTimeKind.Utc);
            var filter = "cn=" + EscapeFilterValue(login);

            using (var conn = LDAPConnectionFactory.GetRootConnection(false))
            {
                var req = new SearchRequest(
                    "ou=UserDirectory," + conn.Suffix,
                    filter,
                    SearchScope.OneLevel,
                    PasswordPolicyAttributes);

                var response = SendSearchRequest(req, conn);
                // Only the first entry is read; the login is escaped, so a wildcard in it cannot
                // widen the match.
                var entry = response.Entries[0];

                string pwdChangedTime = GetAttributeFirstValue(entry.Attributes[PwdChangedTimeAttribute]);
                DateTime changedTime = pwdChangedTime != null ? DateTime.ParseExact(pwdChangedTime, GeneralizedTimeFormat, CultureInfo.InvariantCulture) : defaultDateTime;

                string pwdLockedTime = GetAttributeFirstValue(entry.Attributes[PwdAccountLockedTimeAttribute]);
                DateTime lockedTime = pwdLockedTime != null ? DateTime.ParseExact(pwdLockedTime, GeneralizedTimeFormat, CultureInfo.InvariantCulture) : defaultDateTime;

                string pwdExpirationWarned = GetAttributeFirstValue(entry.Attributes[PwdExpirationWarnedAttribute]);
                DateTime expirationWarnedTime = pwdExpirationWarned != null ? DateTime.ParseExact(pwdExpirationWarned, GeneralizedTimeFormat, CultureInfo.InvariantCulture) : defaultDateTime;

                List<string> pwdFailureTimeStrings = GetAttributeValues(entry.Attributes[PwdFailureTimeAttribute]);
                List<DateTime> pwdFailureTime = null;
                if (pwdFailureTimeStrings != null)
                {
                    pwdFailureTime = new List<DateTime>();
                    pwdFailureTimeStrings.ForEach((value) =>
                    {
                        // ParseExact tries each format in turn. Values matching the microsecond
                        // pattern, which has a quoted 'Z', parse with Kind Unspecified, while the
                        // absent-value default is Utc.
                        pwdFailureTime.Add(DateTime.ParseExact(value, new[] { GeneralizedTimeFormat, "yyyyMMddHHmmss.ffffff'Z'" }, CultureInfo.InvariantCulture, DateTimeStyles.None));
                    });
                }

                string pwdGraceUseTime = GetAttributeFirstValue(entry.Attributes[PwdGraceUseTimeAttribute]);
                DateTime graceUseTime = pwdGraceUseTime != null ? DateTime.ParseExact(pwdGraceUseTime, GeneralizedTimeFormat, CultureInfo.InvariantCulture) : defaultDateTime;

                // An absent pwdReset value reads as false.
                bool reset = GetAttributeFirstValueBool(entry.Attributes[PwdResetAttribute], false);

                return new UserPasswordState()
                {
                    ChangedTime = changedTime,
                    LockedTime = lockedTime,
                    ExpirationWarnedTime = expirationWarnedTime,
                    FailureTime = pwdFailureTime,
                    GraceUseTime = graceUseTime,
                    Reset = reset
                };
            }
        }


        #region Private Methods

        private void UpdateCache()
        {
        }

        /// <summary>
        /// Escapes the five characters RFC 4515 reserves in filter values, character by character,
        /// so a backslash is never escaped twice. For example "a*(b)" becomes "a\2a\28b\29". Null
        /// and empty input are returned unchanged.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder(value.Length);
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
        /// Escapes an RFC 4514 attribute value: special characters get a backslash prefix, NUL
        /// becomes \00, '#' is escaped only at the start, and a space only at the start or end. For
        /// example " a#b " becomes "\ a#b\ " and "#x" becomes "\#x".
        /// </summary>
        private static string EscapeDNValue(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            var escaped = new StringBuilder(value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                switch (c)
                {
                    case '\\':
                    case ',':
                    case '+':
                    case '"':
                    case '<':
                    case '>':
                    case ';':
                    case '=':
                        escaped.Append('\\').Append(c);
                        break;
                    case '\0':
                        escaped.Append("\\00");
                        break;
                    case '#':
                        escaped.Append(i == 0 ? "\\#" : "#");
                        break;
                    case ' ':
                        escaped.Append(i == 0 || i == value.Length - 1 ? "\\ " : " ");
                        break;
                    default:
                        escaped.Append(c);
                        break;
                }
            }
            return escaped.ToString();
        }

        private void AddUser(User user, LDAPConnection conn)
        {
            try
            {
                // The GUID is written to the caller's object before the add is sent, so it stays
                // set even if the add fails.
                user.CognexUID = System.Guid.NewGuid().ToString();
                var request = new AddRequest(
                    GetUserDN(user.Login, conn.Suffix),
                    new DirectoryAttribute[] { }
                );
                request.Attributes.Add(new DirectoryAttribute(ObjectClass, UserObjectClasses));
                request.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, user.CognexUID));
                if (!string.IsNullOrEmpty(user.GivenName))
                {
                    request.Attributes.Add(new DirectoryAttribute(UserGivenNameAttribute, user.GivenName));
                }
                // sn is required by the person objectClass, so an empty surname falls back to the
                // login; UpdateUser applies the same fallback.
                request.Attributes.Add(new DirectoryAttribute(UserSurnameAttribute, string.IsNullOrEmpty(user.Surname) ? user.Login : user.Surname));
                request.Attributes.Add(new DirectoryAttribute(UserLoginAttribute, user.Login));
                request.Attributes.Add(new DirectoryAttribute(RequirePasswordResetAttribute, BoolToLDAPBool(user.RequirePasswordReset)));
                if (user.AccountLocked)
                {
                    request.Attributes.Add(new DirectoryAttribute(PwdAccountLockedTimeAttribute, PwdAccountLocked));
                }

                if (string.IsNullOrEmpty(user.RemoteAuthUser))
                {
                    // If password empty, set NONE hashed password.
                    // ACL cannot have empty attribute for user
                    request.Attributes.Add(new DirectoryAttribute(UserPasswordAttribute, user.Password ?? ""));
                }
                else
                {
                    // remote-authenticated users make use of an externally managed credential mechanism 
                    request.Attributes.Add(new DirectoryAttribute(RemoteAuthUserAttribute, user.RemoteAuthUser));
                    // An absent domain is stored as an empty string rather than left out.
                    request.Attributes.Add(new DirectoryAttribute(RemoteAuthDomainAttribute, user.RemoteAuthDomain ?? ""));
                }

                // The user entry must exist before permission children can be added under its DN.
                // If a later permission add fails, the user and any earlier permissions remain and
                // the catch reports the failure.
                SendAddRequest(request, conn);

                // Add permissions
                if (user.Permissions != null)
                {
                    foreach (CognexPermission permission in user.Permissions)
                    {
                        AddPermission(user.Login, permission, conn);
                    }
                }
             
                // The password is blanked on the object returned by Clone before it is handed to
                // the handlers.
                var notifyUser = user.Clone();
                notifyUser.Password = string.Empty;
                DoUserCreate(notifyUser, StatusOK);
            }
            catch (Exception e)
            {
                var notifyUser = user.Clone();
                notifyUser.Password = string.Empty;
                DoUserCreate(notifyUser, e.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(UsersOU);
            }
        }

        /// <summary>
        /// Compares the incoming user with the stored entry and sends only the differing
        /// attributes. The rename runs first because every later request builds its DN from the new
        /// login.
        /// </summary>
        private void UpdateUser(User user, LDAPConnection conn)
        {
            User oldUser = null;
            try
            {
                // An update needs the stored ID to find the old entry. Without one, or when no user
                // has it, it throws 1015.
                if (string.IsNullOrEmpty(user.CognexUID))
                {
                    throw new CDSException(CDSException.USER_HAS_NO_VALID_UID);
                }

                oldUser = GetUserByID(user.CognexUID);
                if (oldUser == null)
                {
                    throw new CDSException(CDSException.USER_HAS_NO_VALID_UID);
                }

                // Modify the DN for the user login (cn= value) if it has changed.
                if (!Equals(user.Login, oldUser.Login))
                {
                    var fromDN = GetUserDN(oldUser.Login, conn.Suffix);
                    var parentDN = "ou=UserDirectory," + conn.Suffix;
                    var newRDN = "cn=" + EscapeDNValue(user.Login);

                    var modDNRequest = new ModifyDNRequest(fromDN, parentDN, newRDN);
                    SendModifyDNRequest(modDNRequest, conn);
                }

                var mods = new List<DirectoryAttributeModification>();
                // Given name: a newly empty value over a stored one deletes the attribute, a
                // different non-empty value replaces it, and both empty do nothing.
                if (string.IsNullOrEmpty(user.GivenName) && !string.IsNullOrEmpty(oldUser.GivenName))
                {
                    mods.Add(GetDirectoryAttributeModification(UserGivenNameAttribute, string.Empty, DirectoryAttributeOperation.Delete));
                }
                else if (!string.IsNullOrEmpty(user.GivenName) && !Equals(user.GivenName, oldUser.GivenName))
                {
                    mods.Add(GetDirectoryAttributeModification(UserGivenNameAttribute, user.GivenName, DirectoryAttributeOperation.Replace));
                }
                // Mutates the caller's object. For login "op1" with an empty surname, sn becomes
                // "op1", and no modification is sent if "op1" is already stored.
                if (string.IsNullOrEmpty(user.Surname))
                {
                    user.Surname = user.Login;
                }
                if (!Equals(user.Surname, oldUser.Surname))
                {
                    mods.Add(GetDirectoryAttributeModification(UserSurnameAttribute, user.Surname, DirectoryAttributeOperation.Replace));
                }
                if (!Equals(user.RequirePasswordReset, oldUser.RequirePasswordReset))
                {
                    mods.Add(GetDirectoryAttributeModification(RequirePasswordResetAttribute, BoolToLDAPBool(user.RequirePasswordReset), DirectoryAttributeOperation.Replace));
                }
                // Locking adds the fixed lock value, and unlocking sends a Delete on the lock
                // attribute.
                if (!Equals(user.AccountLocked, oldUser.AccountLocked))
                {
                    mods.Add(GetDirectoryAttributeModification(
                        PwdAccountLockedTimeAttribute,
                        PwdAccountLocked,
                        user.AccountLocked ? DirectoryAttributeOperation.Add : DirectoryAttributeOperation.Delete));
                }

                // Only a non-empty password for a user who is not remote-authenticated is written;
                // this is why AddUpdateUsers blanks passwords.
                if (string.IsNullOrEmpty(user.RemoteAuthUser) && !string.IsNullOrEmpty(user.Password))
                {
                    // allow the change the password if we are not using remote-authentication
                    mods.Add(GetDirectoryAttributeModification(UserPasswordAttribute, user.Password, DirectoryAttributeOperation.Replace));
                }

                // Skip change request if we just have a login field (since we have taken care of that)
                if (mods.Count > 0)
                {
                    string dn = GetUserDN(user.Login, conn.Suffix);
                    var request = new ModifyRequest(dn, mods.ToArray());
                    SendModifyRequest(request, conn);
                }
                
                // remove old permissions; a null list counts as empty, as in AddUser
                if (user.Permissions == null)
                {
                    user.Permissions = new List<CognexPermission>();
                }
                // Old permissions whose UID is absent from the new list are removed. New items
                // with no UID never match, so they do not protect an old entry. For old {A,B} and
                // new {A, X without a UID}, B is removed, A is updated and X is added.
                var permissionsToRemove = oldUser.Permissions.FindAll(p => user.Permissions.FindIndex(x => Equals(p.CognexUID, x.CognexUID)) == -1);
                foreach (var permission in permissionsToRemove)
                {
                    // Removals happen before the duplicate check in AddUpdatePermissions, so a
                    // duplicate failure leaves them already done.
                    RemovePermission(user.Login, permission, conn);
                }

                // Uses the new login, since the rename above has already moved the entry.
                AddUpdatePermissions(user.Login, user.Permissions, conn);

                var newUser = user.Clone();
                newUser.Password = string.Empty;
                // oldUser comes from GetUserByID, so its Password is already empty.
                DoUserChange(oldUser, newUser, StatusOK);
            }
            catch (Exception e)
            {
                var newUser = user.Clone();
                newUser.Password = string.Empty;
                // oldUser is still null if the failure happened before or during the lookup by
                // UID.
                DoUserChange(oldUser, newUser, e.Message);
                throw;
            }
            finally
            {
                SetLastChangeForDirectory(UsersOU);
            }
        }

        /// <summary>
        /// Nothing is written until the whole list has passed the duplicate check.
        /// </summary>
        private void AddUpdatePermissions(string userLogin, List<CognexPermission> permissions, LDAPConnection conn)
        {
            // Check for dups in the new list
            if (permissions.GroupBy(p => p.EntityRef).SelectMany(grp => grp.Skip(1)).Count() > 0)
            {
                throw new CDSException(CDSException.DUPLICATE_ENTITY_REFERENCES);
            }

            foreach (var permission in permissions)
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


        private void AddPermission(string userLogin, CognexPermission permission, LDAPConnection conn)
        {
            // Check that UserLevelRef and EntityRef are valid values.
            CheckUserLevelRef(permission.UserLevelRef, conn);
            CheckEntityRef(permission.EntityRef, conn);

            // Must be set before GetPermissionDN, because the child entry's RDN is built from this
            // UID.
            permission.CognexUID = System.Guid.NewGuid().ToString();
            var request = new AddRequest(
                GetPermissionDN(userLogin, permission, conn),
                new DirectoryAttribute[0]);
            request.Attributes.Add(new DirectoryAttribute(ObjectClass, PermissionObjectClasses));
            request.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, permission.CognexUID));
            request.Attributes.Add(new DirectoryAttribute(PermissionUserLevelRefAttribute, permission.UserLevelRef));
            request.Attributes.Add(new DirectoryAttribute(PermissionEntityRefAttribute, permission.EntityRef));
            SendAddRequest(request, conn);
        }

        private void UpdatePermission(string userLogin, CognexPermission permission, LDAPConnection conn)
        {
            if (string.IsNullOrEmpty(permission.CognexUID))
            {
                throw new CDSException(CDSException.PERMISSION_HAS_NO_VALID_UID);
            }

            // The search base is this user's DN, so a UID belonging to another user's permission
            // yields PERMISSION_NOT_FOUND.
            var oldPermission = GetPermissionByCognexUID(userLogin, permission.CognexUID, conn);
            if (oldPermission == null)
            {
                throw new CDSException(CDSException.PERMISSION_NOT_FOUND);
            }

            var mods = new List<DirectoryAttributeModification>();
            // References are re-validated only when they change; a permission identical to the
            // stored one sends no request.
            if (!Equals(permission.UserLevelRef, oldPermission.UserLevelRef))
            {
                CheckUserLevelRef(permission.UserLevelRef, conn);
                mods.Add(GetDirectoryAttributeModification(PermissionUserLevelRefAttribute, permission.UserLevelRef, DirectoryAttributeOperation.Replace));
            }

            if (!Equals(permission.EntityRef, oldPermission.EntityRef))
            {
                CheckEntityRef(permission.EntityRef, conn);
                mods.Add(GetDirectoryAttributeModification(PermissionEntityRefAttribute, permission.EntityRef, DirectoryAttributeOperation.Replace));
            }

            if (mods.Count == 0)
            {
                return; // no changes to make
            }

            var request = new ModifyRequest(
                GetPermissionDN(userLogin, permission, conn),
                mods.ToArray()
                );
            SendModifyRequest(request, conn);
        }

        private void RemovePermission(string userLogin, CognexPermission permission, LDAPConnection conn)
        {
            // The DN is rebuilt from the login and UID, so the stored entry is not read before it
            // is deleted.
            var request = new DeleteRequest(GetPermissionDN(userLogin, permission, conn));
            SendDeleteRequest(request, conn);
        }

        private CognexPermission GetPermissionByCognexUID(string userLogin, string uid, LDAPConnection conn)
        {
            string filter = "cognexUID=" + EscapeFilterValue(uid);
            return SearchSinglePermission(filter, userLogin, conn);
        }

        private List<CognexPermission> GetPermissions(User user, LDAPConnection conn)
        {
            // Matches every direct child of the user entry that has a cognexUID value.
            string filter = "cognexUID=*";
            return SearchPermissions(filter, user.Login, conn);
        }


        /// <summary>
        /// Zero matches return null; more than one throws TOO_MANY_RESULTS. SearchSinglePermission
        /// follows the same rule.
        /// </summary>
        private User SearchSingleUser(string filter, LDAPConnection conn)
        {
            var users = SearchUsers(filter, conn);
            if (users.Count == 0)
            {
                return null;
            }

            if (users.Count > 1)
            {
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }

            return users[0];
        }

        private List<User> SearchUsers(string filter, LDAPConnection conn)
        {
            string base_ = "ou=UserDirectory," + conn.Suffix;
            string[] attributes = new[] { "*", PwdAccountLockedTimeAttribute }; // Should always return this anyway.

            var users = new List<User>();

            var req = new SearchRequest(
                base_,
                filter,
                SearchScope.OneLevel,
                attributes);

            // For users we want paged search results as there may be many user entries
            var pageReq = new PageResultRequestControl(UserSearchPageSize);
            req.Controls.Add(pageReq);

            while (true)
            {
                // Send search
                var response = SendSearchRequest(req, conn);
                // Takes the first response control as the paged-results control that carries the
                // cookie.
                var pageRes = (PageResultResponseControl)response.Controls[0];

                // Process entries
                foreach (SearchResultEntry entry in response.Entries)
                {
                    var user = LDAPEntryToUser(entry);
                    // Each user costs one additional permission search, so 250 users mean 3 page
                    // searches plus 250 permission searches.
                    user.Permissions = GetPermissions(user, conn);
                    users.Add(user);
                }

                // An empty cookie marks the last page of a paged-results search.
                if (pageRes.Cookie.Length == 0)
                {
                    break;
                }
                
                // Configure request for next page of results
                pageReq.Cookie = pageRes.Cookie;
            }

            // Paged search results are sorted by size. We really want them sorted by name
            var sortedUsers = users.OrderBy(user => user).ToList();
            return new List<User>(sortedUsers);
        }

        private CognexPermission SearchSinglePermission(string filter, string userLogin, LDAPConnection conn)
        {
            var permissions = SearchPermissions(filter, userLogin, conn);
            if (permissions.Count == 0)
            {
                return null;
            }
            
            if (permissions.Count > 1)
            {
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            }
            
            return permissions[0];
        }

        /// <summary>
        /// OneLevel scope under the user DN returns only the direct child entries, which are the
        /// permission entries.
        /// </summary>
        private List<CognexPermission> SearchPermissions(string filter, string userLogin, LDAPConnection conn)
        {
            var request = new SearchRequest(
                GetUserDN(userLogin, conn.Suffix),
                filter,
                SearchScope.OneLevel,
                AllAttributes);

            var response = SendSearchRequest(request, conn);

            var permissions = new List<CognexPermission>();
            foreach (SearchResultEntry entry in response.Entries)
            {
                permissions.Add(LDAPEntryToPermission(entry));
            }

            return permissions;
        }

        private User LDAPEntryToUser(SearchResultEntry entry)
        {
            string login = GetAttributeFirstValue(entry.Attributes[UserLoginAttribute]);
            string givenName = GetAttributeFirstValue(entry.Attributes[UserGivenNameAttribute]);
            string surname = GetAttributeFirstValue(entry.Attributes[UserSurnameAttribute]);
            string uid = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
            string domain = GetAttributeFirstValue(entry.Attributes[RemoteAuthDomainAttribute]);
            string remoteAuthUser = GetAttributeFirstValue(entry.Attributes[RemoteAuthUserAttribute]);
            string requirePasswordResetStr = GetAttributeFirstValue(entry.Attributes[RequirePasswordResetAttribute]);
            // Boolean.Parse ignores case, so "TRUE" and "true" both parse; any other stored value
            // throws FormatException.
            bool requiredChange = requirePasswordResetStr != null ? Boolean.Parse(requirePasswordResetStr) : false;
            // Any value at all counts as locked; the stored time is kept as a string, or empty
            // when the account is not locked.
            bool accountLocked = GetAttributeFirstValue(entry.Attributes[PwdAccountLockedTimeAttribute]) != null;
            string accountLockedTime = accountLocked ? GetAttributeFirstValue(entry.Attributes[PwdAccountLockedTimeAttribute]) : string.Empty;

            // Password is always empty on users read back, and Permissions is left unset for
            // SearchUsers to fill.
            return new User
            {
                Surname = surname,
                GivenName = givenName,
                Login = login,
                Password = string.Empty,
                CognexUID = uid,
                RequirePasswordReset = requiredChange,
                AccountLocked = accountLocked,
                AccountLockedTime = accountLockedTime,
                RemoteAuthDomain = domain,
                RemoteAuthUser = remoteAuthUser,
            };
        }

        private CognexPermission LDAPEntryToPermission(SearchResultEntry entry)
        {
            string userLevelRef = GetAttributeFirstValue(entry.Attributes[PermissionUserLevelRefAttribute]);
            string entityRef = GetAttributeFirstValue(entry.Attributes[PermissionEntityRefAttribute]);
            string uid = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]);
                
            return new CognexPermission
            {
                EntityRef = entityRef,
                UserLevelRef = userLevelRef,
                CognexUID = uid
            };
        }

        private string GetPermissionDN(string userLogin, CognexPermission permission, LDAPConnection conn)
        {
            // Gives "cognexUID=<uid>,cn=<login>,ou=UserDirectory,<suffix>". A GUID string holds
            // only hex digits and hyphens, so escaping leaves it unchanged.
            return "cognexUID=" + EscapeDNValue(permission.CognexUID) + "," + GetUserDN(userLogin, conn.Suffix);
        }

        private void CheckUserLevelRef(string userLevelRef, LDAPConnection conn)
        {
            // A null DN from the lookup under UserLevelsOU is treated as a missing user level.
            if (GetDNForCognexUID(userLevelRef, UserLevelsOU, conn) == null)
            {
                throw new CDSException(CDSException.INVALID_USER_LEVEL_REFERENCE);
            }
        }

        private void CheckEntityRef(string entityRef, LDAPConnection conn)
        {
            // A product counts only if it also declares the Permissions feature; devices need only
            // a matching UID.
            var productsFilter = "(&(cognexUID=" + EscapeFilterValue(entityRef) + ")(cognexSupportedFeature=Permissions))";

            // The && short-circuits, so the products lookup runs only when no device matches.
            if (GetDNForCognexUID(entityRef, DevicesOU, conn) == null &&
                GetDNForCognexUIDFiltered(entityRef, ProductsOU, productsFilter, conn) == null)
            {
                throw new CDSException(CDSException.INVALID_ENTITY_REFERENCE);
            }
        }

        /// <summary>
        /// The null check avoids invoking an event with no subscribers. Swallowing handler
        /// exceptions keeps a notifier from changing the operation's outcome or hiding the
        /// exception the caller rethrows; the three other wrappers follow the same pattern.
        /// </summary>
        private void DoUserCreate(User user, string status)
        {
            try
            {
                if (UserCreate != null) UserCreate(user, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoUserChange(User oldUser, User newUser, string status)
        {
            try
            {
                if (UserChange != null) UserChange(oldUser, newUser, status);
            }
            catch (Exception)
            {
            }
        }

        private void DoUserRemove(User user, string status)
        {
            try
            {
                if (UserRemove != null) UserRemove(user, status);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Passes only the login string, not a User object, so no password can reach these
        /// handlers.
        /// </summary>
        private void DoPasswordChange(string userName, string status)
        {
            try
            {
                if (PasswordChange != null) PasswordChange(userName, status);
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
