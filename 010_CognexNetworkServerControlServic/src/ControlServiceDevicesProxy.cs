/*
 * Forwards device calls to an IDevicesSecure implementer and serves both IDevicesSecure and
 * IDevices from one set of public methods. Each forwarded call runs inside the base class's read
 * lock and exception handler. Getters fall back to 0, null or an empty list when a handled
 * exception leaves no result. PrincipalPermission attributes ask the runtime to check the caller's
 * role before each method body, and AddUpdateDevices and DeleteDevice name NETWORKSERVER.MANAGE.
 * OnDeviceCreate, OnDeviceChange and OnDeviceRemove turn device events into audit messages.
 */
using System;
using System.Collections.Generic;
using System.Security.Permissions;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ControlServiceDevicesProxy : ControlServiceProxyBase, IDevicesSecure, IDevices
    {
        /// <summary>
        /// Held as IDevicesSecure; the IDevices members resolve to the same public methods and
        /// reach this single implementer.
        /// </summary>
        private readonly IDevicesSecure _devicesImplementerSecure;
        public ControlServiceDevicesProxy(IDevicesSecure implementer)
        {
            _devicesImplementerSecure = implementer;
        }

        #region IDevicesSecure
        public long GetLastChange()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _devicesImplementerSecure.GetLastChange();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // A handled failure yields 0, so callers cannot tell it apart from a real stamp of 0.
            return 0;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void AddUpdateDevices(List<CognexDevice> devices)
        {
            // Takes the read lock, as every member here does, so adds and updates may overlap with
            // lookups and with each other.
            _rwLock.EnterReadLock();
            try
            {
                _devicesImplementerSecure.AddUpdateDevices(devices);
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
        #endregion

        [PrincipalPermission(SecurityAction.Demand, Role = "")]
        public void UpdateDevice(CognexDevice device)
        {
            _rwLock.EnterReadLock();
            try
            {
                _devicesImplementerSecure.UpdateDevice(device);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "NETWORKSERVER.MANAGE")]
        public void DeleteDevice(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                _devicesImplementerSecure.DeleteDevice(id);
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

        [PrincipalPermission(SecurityAction.Demand, Role = "")]
        public CognexDevice GetDeviceByID(string id)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _devicesImplementerSecure.GetDeviceByID(id);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns null when the lookup failed and HandleException returned; GetDeviceByName
            // below does the same.
            return null;
        }

        [PrincipalPermission(SecurityAction.Demand, Role = "")]
        public CognexDevice GetDeviceByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                return _devicesImplementerSecure.GetDeviceByName(name);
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
        
        [PrincipalPermission(SecurityAction.Demand, Role = "")]
        public List<CognexDevice> GetDevices()
        {
            _rwLock.EnterReadLock();
            try
            {
                // Writes the current session to the console before the listing is fetched, so each
                // GetDevices call leaves a console trace, though no audit message is sent.
                Console.WriteLine(@"<------------AUDIT: " + SessionManager.CurrentSession);
                return _devicesImplementerSecure.GetDevices();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns an empty list, not null, after a handled failure.
            return new List<CognexDevice>();
        }

        public void OnDeviceCreate(CognexDevice device, string status)
        {
            // Records the audit name AddDevice with the new device as the only parameter.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "AddDevice",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("device", device)
                    },
                    status
                )
            );
        }

        public void OnDeviceChange(CognexDevice oldDevice, CognexDevice newDevice, string status)
        {
            // Records the old and new device side by side, so the audit entry shows what changed.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "UpdateDevice",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("oldDevice", oldDevice),
                        new AuditMsgMethodParam("newDevice", newDevice)                        
                    },
                    status
                )
            );
        }

        public void OnDeviceRemove(CognexDevice device, string status)
        {
            // Records the removed device object under DeleteDevice.
            SendAuditMsg(
                new AuditMsgMethodCall(
                    "DeleteDevice",
                    new List<AuditMsgMethodParam>
                    {
                        new AuditMsgMethodParam("device", device)
                    },
                    status
                )
            );
        }     
    }
}
