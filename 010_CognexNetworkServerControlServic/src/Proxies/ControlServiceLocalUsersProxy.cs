/*
 * Service-facing wrapper around an ILocalUsers implementation. Each call takes the shared read
 * lock from ControlServiceProxyBase, forwards to the implementer and routes any exception to
 * HandleException. If HandleException returns instead of throwing, the method returns a fallback
 * of -1, null or an empty list. Management calls carry a PrincipalPermission demand for the
 * NETWORKSERVER.MANAGE role. SetPassword instead checks the session user for the CDSMANAGE
 * privilege and validates the new password first. The On… callbacks turn local user creation,
 * change, removal and password change into AuditMsgMethodCall records sent through SendAuditMsg.
 */
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.ServiceBase.Internal.Models;

namespace Cognex.NetworkServer.ControlService.Application.Proxies
{

    public class ControlServiceLocalUsersProxy : ControlServiceProxyBase, ILocalUsers
    {
        /// <summary>
        /// Supplied at construction; every member except the On… callbacks forwards to it.
        /// </summary>
        private readonly ILocalUsers _localUsersImplementer;

        public ControlServiceLocalUsersProxy(ILocalUsers implementer)
        {
            _localUsersImplementer = implementer;
        }

        public long GetLastChange()
        {
            // The lock is released in finally, so it is freed even when the implementer or
            // HandleException throws.
            _rwLock.EnterReadLock();
            try
            {
                return _localUsersImplementer.GetLastChange();
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reached only when HandleException returns without rethrowing, in which case callers
            // see -1.
            return -1;
        }

        /// <summary>
        /// The demand is checked against the current principal before the body runs. A caller
        /// without the role gets a SecurityException, and the lock is never taken.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void AddUpdateLocalUsers(List<LocalUser> localUsers)
        {
            _rwLock.EnterReadLock();
            try
            {
                _localUsersImplementer.AddUpdateLocalUsers(localUsers);
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteLocalUser(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _localUsersImplementer.DeleteLocalUser(id);
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteLocalUserSL(string id)
        {
            // Carries the same role demand and forwards to DeleteLocalUser, so both names behave
            // the same.
            DeleteLocalUser(id);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public LocalUser GetLocalUserByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _localUsersImplementer.GetLocalUserByID(id);
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public LocalUser GetLocalUserByLogin(string login)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _localUsersImplementer.GetLocalUserByLogin(login);
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<LocalUser> GetLocalUsers()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _localUsersImplementer.GetLocalUsers();
            }
            catch (System.Exception ex) { HandleException(ex);}
            finally
            {
                _rwLock.ExitReadLock();
            }

            // An empty list rather than null is returned when HandleException does not rethrow.
            return new List<LocalUser>();
        }

        public void SetPassword(UserCredentials userCredentials)
        {
            _rwLock.EnterReadLock();
            try
            {
                // The privilege check uses the context of the session's own user, not the login
                // whose password is being set, so a user holding CDSMANAGE can set another user's
                // password.
                var userContext = SessionManager.GetUserContext(SessionManager.CurrentSession.User);

                if (userContext == null || !userContext.Core.HasPrivilege(PrivilegeTree.CDSMANAGE))
                {
                    throw new SecurityException();
                }

                // A rejected password raises CDSException. The response status is set from it
                // first, then the exception is rethrown to the outer catch and reaches
                // HandleException.
                try
                {
                    ControlServiceApplication.CheckPassword(userCredentials.Password);
                }
                catch (CDSException exc)
                {
                    SetReponseStatus(exc);
                    throw;
                }

                _localUsersImplementer.SetPassword(userCredentials);
                // SetDirty runs only after the implementer succeeds; any exception above skips it.
                SessionManager.SetDirty(userCredentials.Login);
            }
            catch (System.Exception ex) { HandleException(ex); }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Each callback packages its arguments as named parameters. LocalUser values are
        /// serialized with XmlSerializer inside the audit message.
        /// </summary>
        public void OnLocalUserCreate(LocalUser localUser, string status)
        {
            SendAuditMsg(new AuditMsgMethodCall("AddLocalUser",
              new List<AuditMsgMethodParam>() { new AuditMsgMethodParam("localUser", localUser) }, status));
        }

        public void OnLocalUserChange(LocalUser oldLocalUser, LocalUser newLocalUser, string status)
        {
            SendAuditMsg(new AuditMsgMethodCall("UpdateLocalUser",
              new List<AuditMsgMethodParam>()
              {
                  new AuditMsgMethodParam("oldLocalUser", oldLocalUser),
                  new AuditMsgMethodParam("newLocalUser", newLocalUser)
              }, status));
        }

        public void OnLocalUserRemove(LocalUser localUser, string status)
        {
            SendAuditMsg(new AuditMsgMethodCall("DeleteLocalUser",
              new List<AuditMsgMethodParam>() { new AuditMsgMethodParam("localUser", localUser) }, status));
        }

        public void OnLocalUserPasswordChange(string localUserName, string status)
        {
            SendAuditMsg(new AuditMsgMethodCall("SetLocalUserPassword",
              new List<AuditMsgMethodParam>() { new AuditMsgMethodParam("localUserName", localUserName) }, status));
        }
    }
}
