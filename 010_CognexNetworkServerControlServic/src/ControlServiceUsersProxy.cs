/*
 * Forwards each IUsers call to the wrapped implementer while holding the base class's read lock,
 * and releases the lock in finally whatever happens. Any exception goes to HandleException; if
 * that returns, the method falls back to -1, null, an empty list or 0. After a successful change,
 * the proxy drops the affected cached login context in SessionManager, so the next login with that
 * name binds to the directory again. The On methods turn user events into audit messages with the
 * password cleared first.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    /// <summary>
    /// Wraps IUsers. The user accounts need NETWORKSERVER.ACCOUNTMANAGEMENT; users change their
    /// own passwords. Changes mark the changed user's session dirty.
    /// </summary>
    internal class ControlServiceUsersProxy : ControlServiceProxyBase, IUsers
    {
        /// <summary>
        /// All user operations go to this implementer; the proxy itself stores no users.
        /// </summary>
        public ControlServiceUsersProxy(IUsers implementer)
        {
            _usersImplementer = implementer;
        }

        public long GetLastChange()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetLastChange();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // This is reached only when HandleException returns instead of rethrowing; -1 is
                // then returned in place of a change time.
                return -1;
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public void AddUpdateUsers(List<User> users)
        {
            _rwLock.EnterReadLock();
            try
            {
                _usersImplementer.AddUpdateUsers(users);
                // Runs only after the implementer accepted the whole list. Each changed login
                // loses its cached context, so a later login with the old password can't be served
                // from SessionManager's hash cache.
                foreach (var user in users)
                {
                    SessionManager.SetDirty(user.Login);
                }
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public void DeleteUser(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _usersImplementer.DeleteUser(id);
                // Only an id is known here, not the login, so every cached context is cleared
                // rather than one.
                SessionManager.Dirty();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public void DeleteUserSL(string id)
        {
            // Does the same work as DeleteUser, under a second name on the interface.
            DeleteUser(id);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public User GetUserByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetUserByID(id);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returned only if HandleException swallowed the exception; the return inside try
            // covers success.
            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public User GetUserByLogin(string login)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetUserByLogin(login);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public List<User> GetUsers()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetUsers();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns an empty list, not null, when the lookup failed and HandleException
            // returned.
            return new List<User>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public List<User> GetUsersPage(int page)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetUsersPage(page);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return new List<User>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public int GetUsersPageCount()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetUsersPageCount();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reports zero pages when the count could not be read.
            return 0;
        }

        /// <summary>
        /// Sets a user's password without the old one: the user's own, or anyone's with
        /// NETWORKSERVER.ACCOUNTMANAGEMENT. The password policy's complexity applies.
        /// </summary>
        public void SetPassword(UserCredentials userCredentials)
        {
            _rwLock.EnterReadLock();
            try
            {
                // Outside a request CurrentSession is null, so login is null and GetUserContext
                // finds no context; the check below then throws.
                var login = SessionManager.CurrentSession?.User;
                var userContext = SessionManager.GetUserContext(login);

                // Allowed when the caller is logged in and either names itself, compared ignoring
                // case as the context cache does, or holds the privilege. For example, session
                // user "Admin" setting "admin" passes without the privilege.
                if (userContext == null || (!string.Equals(login, userCredentials.Login, StringComparison.OrdinalIgnoreCase) &&
                                            !userContext.Core.HasPrivilege(PrivilegeTree.CDSACCOUNTMANAGEMENT)))
                {
                    throw new SecurityException();
                }

                // Checked before the store is touched, so a rejected password leaves the old one
                // in place.
                ControlServiceApplication.CheckPassword(userCredentials.Password);
                _usersImplementer.SetPassword(userCredentials);
                // Dropping the cached context means the old password no longer matches a cached
                // hash, so the next login must bind with the new one.
                SessionManager.SetDirty(userCredentials.Login);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The user's own change, proven by the old password; the directory's password policy applies.
        /// </summary>
        public void SetUserPassword(UserCredentials userCredentials, string newPassword)
        {
            _rwLock.EnterReadLock();
            try
            {
                // The new password is vetted before the implementer sees it; a rejection skips
                // both the store and SetDirty.
                ControlServiceApplication.CheckPassword(newPassword);
                _usersImplementer.SetUserPassword(userCredentials, newPassword);
                SessionManager.SetDirty(userCredentials.Login);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.ACCOUNTMANAGEMENT")]
        public UserPasswordState GetPasswordState(string login)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _usersImplementer.GetPasswordState(login);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        /// <summary>
        /// The audit records carry no password.
        /// </summary>
        public void OnUserCreate(User user, string status)
        {
            // Each audit call is built with the given status and sent through the base class's
            // SendAuditMsg.
            SendAuditMsg(new AuditMsgMethodCall("AddUser",
                new List<AuditMsgMethodParam> { new AuditMsgMethodParam("user", WithoutPassword(user)) }, status));
        }

        public void OnUserChange(User oldUser, User newUser, string status)
        {
            // Both versions are logged so the audit shows what changed, each without its password.
            SendAuditMsg(new AuditMsgMethodCall("UpdateUser",
                new List<AuditMsgMethodParam>
                {
                    new AuditMsgMethodParam("oldUser", WithoutPassword(oldUser)),
                    new AuditMsgMethodParam("newUser", WithoutPassword(newUser))
                }, status));
        }

        public void OnUserRemove(User user, string status)
        {
            SendAuditMsg(new AuditMsgMethodCall("DeleteUser",
                new List<AuditMsgMethodParam> { new AuditMsgMethodParam("user", WithoutPassword(user)) }, status));
        }

        public void OnPasswordChange(string userName, string status)
        {
            // Only the user name goes into the record; no password is passed to this method.
            SendAuditMsg(new AuditMsgMethodCall("SetPassword",
                new List<AuditMsgMethodParam> { new AuditMsgMethodParam("userName", userName) }, status));
        }

        /// <summary>
        /// Null passes through as null. The password is cleared on the result of Clone, not on
        /// user, so the caller's object keeps its value as long as Clone returns a separate
        /// instance.
        /// </summary>
        private static User WithoutPassword(User user)
        {
            if (user == null)
            {
                return null;
            }

            var copy = user.Clone();
            copy.Password = null;
            return copy;
        }

        private readonly IUsers _usersImplementer;
    }
}
