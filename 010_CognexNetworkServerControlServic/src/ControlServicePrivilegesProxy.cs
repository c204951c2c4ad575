/*
 * Wraps an IPrivileges implementer so that every call forwarded to it runs under the read side of
 * the lock shared through ControlServiceProxyBase, and exceptions from it become fallback values.
 * Each wrapper delegates inside try/catch/finally. On failure, HandleException logs the error and
 * sets the HTTP status, and the method returns a fixed fallback (-1, null, an empty list or 0)
 * instead of throwing. Most calls demand the NETWORKSERVER.MANAGE role, but GetLastChange and the
 * On* callbacks don't. The On* methods turn create, change and remove notifications into audit
 * method-call messages, sent through SendAuditMsg with the current session's user and location.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServicePrivilegesProxy : ControlServiceProxyBase, IPrivileges
    {
        /// <summary>
        /// The implementer is stored without a null check, so a null one only shows up later as an
        /// exception inside each wrapper's try, which is turned into that wrapper's fallback.
        /// </summary>
        public ControlServicePrivilegesProxy(IPrivileges implementer)
        {
            _privilegesImplementer = implementer;
        }

        public long GetLastChange()
        {
            // The lock is static in the base class, so this read lock is shared with every other
            // proxy instance and type. Any number of readers may hold it at once.
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetLastChange();
            }
            catch (Exception ex)
            {
                HandleException(ex);
                // Failure yields -1 here, while the products and security proxies return 0 from
                // their GetLastChange. Callers comparing change stamps across proxies must allow
                // for both.
                return -1;
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// The role demand is checked on entry, before the try block, so a caller lacking the role
        /// gets the SecurityException rather than the swallowed-error path below.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void AddUpdatePrivileges(List<CognexPrivilege> privileges)
        {
            _rwLock.EnterReadLock();
            try
            {
                // Errors from the implementer are not rethrown, so the caller gets a normal
                // return; a web caller sees status 500 with the description set by
                // HandleException.
                _privilegesImplementer.AddUpdatePrivileges(privileges);
            }
            catch (Exception ex)
            {
                // Whatever part of the list the implementer applied before failing is left as it
                // is; nothing here undoes it.
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeletePrivilege(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _privilegesImplementer.DeletePrivilege(id);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeletePrivilegeSL(string id)
        {
            // Forwards to DeletePrivilege, so locking and error handling happen there, and the
            // role is demanded on both methods.
            DeletePrivilege(id);
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public CognexPrivilege GetRootPrivilege()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetRootPrivilege();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reached only when the catch ran, because the try block returns on success.
            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public CognexPrivilege GetPrivilegeByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetPrivilegeByID(id);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public CognexPrivilege GetPrivilegeByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetPrivilegeByName(name);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<CognexPrivilege> GetPrivileges()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetPrivileges();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // A failure yields a new empty list rather than null, so callers can iterate the
            // result without a null check.
            return new List<CognexPrivilege>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public List<CognexPrivilege> GetPrivilegesPage(int page)
        {
            _rwLock.EnterReadLock();
            try
            {
                // The page number is passed through unchanged; no range check happens here, so
                // out-of-range handling is up to the implementer.
                return _privilegesImplementer.GetPrivilegesPage(page);
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return new List<CognexPrivilege>();
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public int GetPrivilegesPageCount()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _privilegesImplementer.GetPrivilegesPageCount();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // A failure reports 0 pages, which a caller can't tell apart from an empty store by
            // the value alone.
            return 0;
        }

        /// <summary>
        /// Audit callbacks take no lock and no role demand. The status string is recorded exactly
        /// as given.
        /// </summary>
        public void OnPrivilegeCreate(CognexPrivilege privilege, string status)
        {
            var privilegeParam = new AuditMsgMethodParam("privilege", privilege);
            // The audit entry records the method name "AddPrivilege", not the proxy's
            // AddUpdatePrivileges, so audit readers see the names passed here.
            var methodCall = new AuditMsgMethodCall("AddPrivilege", new List<AuditMsgMethodParam> { privilegeParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnPrivilegeChange(CognexPrivilege oldPrivilege, CognexPrivilege newPrivilege, string status)
        {
            var oldPrivilegeParam = new AuditMsgMethodParam("oldPrivilege", oldPrivilege);
            var newPrivilegeParam = new AuditMsgMethodParam("newPrivilege", newPrivilege);
            // The parameters are listed old first, then new, which is the order the audit message
            // keeps.
            var methodCall = new AuditMsgMethodCall("UpdatePrivilege", new List<AuditMsgMethodParam> { oldPrivilegeParam, newPrivilegeParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnPrivilegeRemove(CognexPrivilege privilege, string status)
        {
            var privilegeParam = new AuditMsgMethodParam("privilege", privilege);
            // The recorded method name is "DeletePrivilege" whichever delete path led here.
            var methodCall = new AuditMsgMethodCall("DeletePrivilege", new List<AuditMsgMethodParam> { privilegeParam }, status);

            SendAuditMsg(methodCall);
        }

        /// <summary>
        /// All calls are delegated to this implementer; it is set once in the constructor and never
        /// replaced.
        /// </summary>
        private readonly IPrivileges _privilegesImplementer;
    }
}
