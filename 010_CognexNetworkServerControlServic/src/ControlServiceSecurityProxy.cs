/*
 * Wraps an ISecurity implementer for password policy and CA settings. Every forwarded call takes
 * the shared static read lock and turns exceptions into HandleException plus a fallback (0 or
 * null). Reading the change stamp and password policy needs no role. Changing either setting
 * demands NETWORKSERVER.SERVERSETTINGS rather than the NETWORKSERVER.MANAGE role used by the other
 * proxies. OnCAChange and OnPasswordPolicyChange record the new values as "SetCA" and
 * "SetPasswordPolicy" audit method calls.
 */
using System;
using System.Security.Permissions;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceSecurityProxy : ControlServiceProxyBase, ISecurity
    {
        public ControlServiceSecurityProxy(ISecurity implementer)
        {
            _securityImplementer = implementer;
        }

        public long GetLastChange()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _securityImplementer.GetLastChange();
            }
            catch (Exception ex)
            {
                // Failure yields 0 here, not the -1 used by the privileges and user-level proxies.
                HandleException(ex);
                return 0;
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        /// <summary>
        /// No role is demanded, so any caller that reaches this proxy can read the password policy.
        /// </summary>
        public CognexPasswordPolicy GetPasswordPolicy()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _securityImplementer.GetPasswordPolicy();
            }
            catch (Exception ex)
            {
                HandleException(ex);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Reached only after an exception; a null return means the read failed.
            return null;
        }

        /// <summary>
        /// Checked on entry before the try, so a caller lacking this role is refused before the
        /// implementer runs.
        /// </summary>
        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]
        public void SetPasswordPolicy(CognexPasswordPolicy passwordPolicy)
        {
            _rwLock.EnterReadLock();
            try
            {
                _securityImplementer.SetPasswordPolicy(passwordPolicy);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]
        public void SetCA(string data)
        {
            _rwLock.EnterReadLock();
            try
            {
                // The data string goes to the implementer unchanged; any parsing or validation
                // happens there.
                _securityImplementer.SetCA(data);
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

        public void OnCAChange(string ca, string status)
        {
            // The full CA string is put into the audit parameter, so it reaches both the local log
            // and the audit sender.
            var caParam = new AuditMsgMethodParam("ca", ca);
            var methodCall = new AuditMsgMethodCall("SetCA", new System.Collections.Generic.List<AuditMsgMethodParam> { caParam }, status);

            SendAuditMsg(methodCall);
        }

        public void OnPasswordPolicyChange(CognexPasswordPolicy passwordPolicy, string status)
        {
            var policyParam = new AuditMsgMethodParam("passwordPolicy", passwordPolicy);
            var methodCall = new AuditMsgMethodCall("SetPasswordPolicy", new System.Collections.Generic.List<AuditMsgMethodParam> { policyParam }, status);

            SendAuditMsg(methodCall);
        }

        /// <summary>
        /// The security implementer behind every forwarded call, set once in the constructor.
        /// </summary>
        private readonly ISecurity _securityImplementer;
    }
}
