/*
 * Wraps an IServiceConfigurator so that each LDAP, service-configuration and backup operation
 * passes through the base class's reader-writer lock and exception handler, and records changes as
 * audit messages. Most reads, Backup, GetBackups and DeleteBackups take the read lock.
 * SetLDAPConfig, SetServiceConfig and Restore take the write lock, so they wait for readers
 * already inside and block new ones. Methods marked with PrincipalPermission require the caller's
 * principal to hold the NETWORKSERVER.SERVERSETTINGS role before the body runs. The On... methods
 * only build AuditMsgMethodCall records and pass them to SendAuditMsg; they touch neither the lock
 * nor the wrapped implementer.
 */
using System;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ControlService.Application.Audit;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceConfiguratorProxy : ControlServiceProxyBase, IServiceConfigurator
    {
        /// <summary>
        /// Every IServiceConfigurator call below is forwarded to this object; it is set once in the
        /// constructor and never reassigned.
        /// </summary>
        private readonly IServiceConfigurator _serviceConfiguratorImplementer;
        public ControlServiceConfiguratorProxy(IServiceConfigurator implementer)
        {
            _serviceConfiguratorImplementer = implementer;
        }

        #region IServiceConfigurator
        /// <summary>
        /// Returns the implementer's LDAP settings under the read lock, so it can run beside other
        /// readers but not during a set or restore.
        /// </summary>
        public LDAPConnectionConfig GetLDAPConfig()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _serviceConfiguratorImplementer.GetLDAPConfig();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                // Runs on both the return and the exception path, so the read lock is released
                // even when the implementer throws.
                _rwLock.ExitReadLock();
            }

            // Reached only when the call threw and HandleException returned instead of rethrowing;
            // the caller then gets a default-constructed config rather than null.
            return new LDAPConnectionConfig();
        }

        /// <summary>
        /// A PrincipalPermission Demand makes the runtime check the current principal for this role
        /// and throw SecurityException before the body runs if the role is missing.
        /// </summary>
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public void SetLDAPConfig(LDAPConnectionConfig config)
        {
            // The write lock is exclusive: it waits until every reader and writer has left, so no
            // Get call can see a half-applied LDAP config.
            _rwLock.EnterWriteLock();
            try
            {
                _serviceConfiguratorImplementer.SetLDAPConfig(config);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }

        public ControlServiceConfig GetServiceConfig()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _serviceConfiguratorImplementer.GetServiceConfig();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // This is the same fallback as in GetLDAPConfig: an empty ControlServiceConfig is
            // returned when HandleException does not rethrow.
            return new ControlServiceConfig();
        }
        
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public void SetServiceConfig(ControlServiceConfig config)
        {
            _rwLock.EnterWriteLock();
            try
            {
                _serviceConfiguratorImplementer.SetServiceConfig(config);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public void Backup()
        {
            // Backup takes only the read lock, so it can run alongside Get calls and other
            // backups, but not during a set or restore.
            _rwLock.EnterReadLock();
            try
            {
                _serviceConfiguratorImplementer.Backup();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public void Restore(string name)
        {
            _rwLock.EnterWriteLock();
            try
            {
                _serviceConfiguratorImplementer.Restore(name);
                // This runs only after Restore returned without throwing and while the write lock
                // is still held, so SessionManager is flagged before any reader sees the restored
                // state.
                Security.SessionManager.Dirty();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public List<string> GetBackups()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _serviceConfiguratorImplementer.GetBackups();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // An empty list is returned on a handled failure, so callers can enumerate the result
            // without a null check.
            return new List<string>();
        }
        
        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.SERVERSETTINGS")]        
        public void DeleteBackups(List<string> names)
        {
            _rwLock.EnterReadLock();
            try
            {
                _serviceConfiguratorImplementer.DeleteBackups(names);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
        }

        public ServerInformation GetServerInfo()
        {
            // Unlike the other members, this method takes no lock, so server information can be
            // read even while a writer holds _rwLock.
            try
            {
                return _serviceConfiguratorImplementer.GetServerInfo();
            }
            catch (Exception e)
            {
                HandleException(e);
            }

            return new ServerInformation();
        }
        #endregion

        public void OnLDAPConfigChange(LDAPConnectionConfig config, string status)
        {
            // The entry is logged under the name SetConfig, not SetLDAPConfig, and the config
            // object is the only parameter recorded.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "SetConfig",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("config", config)
                    },
                    status
                )
            );
        }

        public void OnBackupCalled(string status)
        {
            // Backup has no arguments, so the audit record carries an empty parameter list and
            // only the status.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "Backup",
                    new List<AuditMsgMethodParam>(),
                    status
                )
            );
        }

        public void OnRestoreCalled(string name, string status)
        {
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "Restore",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("name", name)
                    },
                    status
                )
            );
        }

        public void OnDeleteBackupsCalled(List<string> names, string status)
        {
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "DeleteBackups",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("names", names)
                    },
                    status
                )
            );
        }

        public void OnControlServiceConfigChange(ControlServiceConfig oldConfig, ControlServiceConfig newConfig, string status)
        {
            // The full change is recorded first, with both configs, before any enable or disable
            // event.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "SetServiceConfig",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("oldConfig", oldConfig),
                        new AuditMsgMethodParam("newConfig", newConfig)
                    },
                    status
                )
            );

            // Compares the flag before and after the change. A change from true to false adds an
            // Audit DISABLED record, false to true adds Audit ENABLED, and an unchanged flag adds
            // nothing; for example, old=true and new=false sends SetServiceConfig, then Audit
            // DISABLED. Both configs must be non-null because their flags are read directly.
            if (oldConfig.AuditClientEnabled && !newConfig.AuditClientEnabled)
            {
                SendAuditMsg(
                    new AuditMsgMethodCall(
                        "Audit DISABLED",
                        new List<AuditMsgMethodParam>(),
                        status
                    )
                );               
            }

            if (newConfig.AuditClientEnabled && !oldConfig.AuditClientEnabled)
            {
                SendAuditMsg(
                    new AuditMsgMethodCall(
                        "Audit ENABLED",
                        new List<AuditMsgMethodParam>(),
                        status
                    )
                );               
            }          
        }        
    }
}
