/*
 * Wraps an IDeviceGroups implementer so that every group query and change runs inside the base
 * class's read lock and exception handler, and turns group create, update and remove events into
 * audit messages. Every lock-taking member here, including AddUpdateDeviceGroups and
 * DeleteDeviceGroup, takes only the read lock. These members may therefore run concurrently with
 * one another and are held back only while other code holds the write lock on _rwLock. The
 * changing members also require the NETWORKSERVER.MANAGE role through PrincipalPermission.
 */
using System;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ControlService.Application.Audit;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceDeviceGroupsProxy : ControlServiceProxyBase, IDeviceGroups
    {
        /// <summary>
        /// This is the target of every forwarded call and is assigned once in the constructor.
        /// </summary>
        private readonly IDeviceGroups _deviceGroupsImplementer;
        public ControlServiceDeviceGroupsProxy(IDeviceGroups implementer)
        {
            _deviceGroupsImplementer = implementer;
        }

        #region IDeviceGroups
        /// <summary>
        /// Returns the implementer's change stamp. The 0 returned below on a handled failure means
        /// a result of 0 can also mean the call failed.
        /// </summary>
        public long GetLastChange()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _deviceGroupsImplementer.GetLastChange();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return 0;
        }

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]        
        public void AddUpdateDeviceGroups(List<CognexDeviceGroup> deviceGroups)
        {
            // Changes take the read lock too, so the implementer must cope with add, update and
            // delete calls arriving concurrently.
            _rwLock.EnterReadLock();
            try
            {
                _deviceGroupsImplementer.AddUpdateDeviceGroups(deviceGroups);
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

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]        
        public void DeleteDeviceGroup(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _deviceGroupsImplementer.DeleteDeviceGroup(id);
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

        [System.Security.Permissions.PrincipalPermission(System.Security.Permissions.SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]        
        public void DeleteDeviceGroupSL(string id)
        {
            // Forwards to DeleteDeviceGroup, so the locking and error handling there apply
            // unchanged.
            DeleteDeviceGroup(id);
        }

        public CognexDeviceGroup GetRootDeviceGroup()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _deviceGroupsImplementer.GetRootDeviceGroup();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns null, not an empty group, when a failure is handled; the ByID and ByName
            // lookups below follow the same rule.
            return null;
        }

        public CognexDeviceGroup GetDeviceGroupByID(string id)
        {
        _rwLock.EnterReadLock();
            try
            {
                return _deviceGroupsImplementer.GetDeviceGroupByID(id);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }

        public CognexDeviceGroup GetDeviceGroupByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _deviceGroupsImplementer.GetDeviceGroupByName(name);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            return null;
        }
        
        public List<CognexDeviceGroup> GetDeviceGroups()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _deviceGroupsImplementer.GetDeviceGroups();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // An empty list is returned on a handled failure, so callers need no null check.
            return new List<CognexDeviceGroup>();
        }
        #endregion
        public void OnDeviceGroupCreate(CognexDeviceGroup deviceGroup, string status)
        {
            // Records the audit name AddDeviceGroup with the created group as the only parameter.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "AddDeviceGroup",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("deviceGroup", deviceGroup)
                    },
                    status
                )
            );
        }

        public void OnDeviceGroupChange(CognexDeviceGroup oldDeviceGroup, CognexDeviceGroup newDeviceGroup, string status)
        {
            // Both versions of the group are recorded, so the audit entry shows the state before
            // and after the update.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "UpdateDeviceGroup",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("oldDeviceGroup", oldDeviceGroup),
                        new AuditMsgMethodParam("newDeviceGroup", newDeviceGroup)                        
                    },
                    status
                )
            );
        }

        public void OnDeviceGroupRemove(CognexDeviceGroup deviceGroup, string status)
        {
            // Records the removed group object under DeleteDeviceGroup, not just its id.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "DeleteDeviceGroup",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("deviceGroup", deviceGroup)
                    },
                    status
                )
            );
        }
    }
}
