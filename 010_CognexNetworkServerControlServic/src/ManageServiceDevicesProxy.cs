/*
 * Forwards IDevices calls to a wrapped implementer under the base class's read lock and exception
 * handler, without any PrincipalPermission checks. UpdateDevice and the three lookups write the
 * current session to the console before delegating, while GetLastChange does not. OnDeviceChange
 * is the only audit hook and records the old and new device under the name UpdateDevice.
 */
using System;
using System.Collections.Generic;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;

namespace Cognex.NetworkServer.ControlService.Application
{
    internal class ManageServiceDevicesProxy : ControlServiceProxyBase, IDevices
    {
        /// <summary>
        /// This field is assigned once in the constructor and receives every forwarded call.
        /// </summary>
        private readonly IDevices _devicesImplementer;
        public ManageServiceDevicesProxy(IDevices implementer)
        {
            _devicesImplementer = implementer;
        }

        #region IDevices      
        public long GetLastChange()
        {
            _rwLock.EnterReadLock();
            try
            {
                return _devicesImplementer.GetLastChange();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns 0 when the call failed and HandleException did not rethrow.
            return 0;
        }
        public void UpdateDevice(CognexDevice device)
        {
            
            _rwLock.EnterReadLock();
            try
            {
                
              // The console line is written before UpdateDevice runs, so it appears even if the
              // update then throws.
              Console.WriteLine(@"<------------AUDIT: UpdateDevice" + SessionManager.CurrentSession);
              _devicesImplementer.UpdateDevice(device);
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

        public CognexDevice GetDeviceByID(string id)
        {
      _rwLock.EnterReadLock();
            try
            {
                Console.WriteLine(@"<------------AUDIT: " + SessionManager.CurrentSession);
                return _devicesImplementer.GetDeviceByID(id);
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns null, not a placeholder device, after a handled failure; GetDeviceByName
            // below behaves the same way.
            return null;
        }

        public CognexDevice GetDeviceByName(string name)
        {
            _rwLock.EnterReadLock();
            try
            {
                Console.WriteLine(@"<------------AUDIT: " + SessionManager.CurrentSession);
                return _devicesImplementer.GetDeviceByName(name);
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

        public List<CognexDevice> GetDevices()
        {
            _rwLock.EnterReadLock();
            try
            {
                Console.WriteLine(@"<------------AUDIT: " + SessionManager.CurrentSession);
                return _devicesImplementer.GetDevices();
            }
            catch (Exception e)
            {
                HandleException(e);
            }
            finally
            {
                _rwLock.ExitReadLock();
            }

            // Returns an empty list after a handled failure, so callers can iterate without a null
            // check.
            return new List<CognexDevice>();
        }
        #endregion

        public void OnDeviceChange(CognexDevice oldDevice, CognexDevice newDevice, string status)
        {
            // Uses the same audit name and parameter names as
            // ControlServiceDevicesProxy.OnDeviceChange, so both proxies produce matching
            // UpdateDevice entries.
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
    }
}
