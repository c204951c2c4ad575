/*
 * Stores devices in the directory for a caller that holds the root connection, and looks them up
 * again. Each public method opens its own connection from LDAPConnectionFactory and passes it to
 * private helpers, which build search, add, modify and modify-DN requests and send them through
 * ManagerBase. Reads go through SearchDevices, which turns each entry into a CognexDevice, and
 * SearchSingleDevice narrows that result to a single device. Writes first find the current entry,
 * then compare old and new attribute values, and finally notify subscribers through the Do
 * methods, which swallow any exception a handler throws.
 */
namespace Cognex.NetworkServer.LDAP.Client {
    using System;
    using System.Collections.Generic;
    using System.DirectoryServices.Protocols;
    using Cognex.NetworkServer.ServiceBase.Internal;
    using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

    /// <summary>
    /// Manages devices: cognexDevice entries named by their cognexUID, each below its device group
    /// in ou=DeviceDirectory. Every add, update or delete advances the devices' last-change stamp,
    /// even on failure, and raises its event with StatusOK or the exception message.
    /// </summary>
    public class DeviceManager : ManagerBase, IDevicesSecure {
        /// <summary>
        /// Internal, so instances are created only inside this assembly.
        /// </summary>
        internal DeviceManager() { }

        /// <summary>
        /// Reads the stamp that every device write advances through
        /// SetLastChangeForDirectory(DevicesOU). Two readings that differ show that an add, update
        /// or delete ran in between, whether or not it succeeded.
        /// </summary>
        public long GetLastChange() {
            return GetLastChangeForDirectory(DevicesOU);
        }

        /// <summary>
        /// An empty CognexUID marks a new device, which gets a fresh GUID; any other value is an
        /// update. The first failure stops the loop, and earlier devices stay applied.
        /// </summary>
        public void AddUpdateDevices(List<CognexDevice> devices) {
            // One connection serves the whole batch, yet each device still advances the stamp and
            // raises its own event.
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                foreach (var device in devices) {
                    if (string.IsNullOrEmpty(device.CognexUID)) {
                        AddDevice(device, conn);
                    } else {
                        UpdateDevice(device, conn);
                    }
                }
            }
        }

        /// <summary>
        /// Opens a connection for a single update. The same rules as the private overload apply,
        /// including the empty-UID check.
        /// </summary>
        public void UpdateDevice(CognexDevice device) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                UpdateDevice(device, conn);
            }
        }

        /// <summary>
        /// Deletes the device and the permissions that refer to it.
        /// </summary>
        public void DeleteDevice(string id) {
            // Stays null if opening the connection or the lookup fails, so the remove event then
            // carries a null device along with the error message.
            CognexDevice device = null;
            try {
                using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                    try {
                        device = SearchSingleDevice(GetIDFilter(id), conn);
                        if (device == null) {
                            throw new CDSException((int)LdapResponseStatus.NoDevicesFound);
                        }
                        // GetDeviceDN searches by the UID a second time, using the same filter as
                        // the lookup above.
                        DeleteEntryAndRelatedPermissions(GetDeviceDN(id, conn), id, conn);
                    } finally {
                        // Runs even when the lookup or the delete throws, so the stamp moves on
                        // failure as well.
                        SetLastChangeForDirectory(DevicesOU);
                    }
                }
                // Raised only once the connection has been disposed.
                DoDeviceRemove(device, StatusOK);
            } catch (Exception ex) {
                DoDeviceRemove(device, ex.Message);
                throw;
            }
        }

        public CognexDevice GetDeviceByID(string id) {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                return SearchSingleDevice(GetIDFilter(id), conn);
            }
        }

        /// <summary>
        /// Matches the name anywhere in the tree. Two devices with the same name make the lookup
        /// throw.
        /// </summary>
        public CognexDevice GetDeviceByName(string name) {
            // The name goes through EscapeFilterValue before it is placed in the filter. No match
            // returns null.
            string filter = "(&(objectclass=cognexDevice)(" + DeviceName + "=" + EscapeFilterValue(name) + "))";
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                return SearchSingleDevice(filter, conn);
            }
        }

        public List<CognexDevice> GetDevices() {
            using (var conn = LDAPConnectionFactory.GetRootConnection()) {
                // Returns every cognexDevice below ou=DeviceDirectory in any group, or an empty
                // list when there are none.
                return SearchDevices("objectclass=cognexDevice", conn);
            }
        }

        /// <summary>
        /// Handlers receive the device or devices and a status string, which is StatusOK or the
        /// message of the exception that stopped the write.
        /// </summary>
        public event AddDeviceDelegate DeviceCreate;
        public event UpdateDeviceDelegate DeviceChange;
        public event DeleteDeviceDelegate DeviceRemove;

        private void AddDevice(CognexDevice device, LDAPConnection conn) {
            try {
                // The GUID is written into the caller's object before the request is sent, and it
                // stays there even if the add fails.
                device.CognexUID = Guid.NewGuid().ToString();
                // The DN is cognexUID=<new GUID> followed by the group's DN. GetDeviceGroupDN
                // throws before anything is sent if the parent is not a device group.
                AddRequest request = new AddRequest(CognexUIDAttribute + "=" + device.CognexUID + "," + GetDeviceGroupDN(device.ParentCognexUID, conn), Array.Empty<DirectoryAttribute>());
                request.Attributes.Add(new DirectoryAttribute(ObjectClass, DeviceObjectClasses));
                request.Attributes.Add(new DirectoryAttribute(CognexUIDAttribute, device.CognexUID));
                // Empty values are left out: the directory takes no empty strings.
                foreach (var attribute in GetDeviceAttributes(device)) {
                    if (!string.IsNullOrEmpty(attribute.Value)) {
                        request.Attributes.Add(new DirectoryAttribute(attribute.Key, attribute.Value));
                    }
                }

                // The create event fires only after the directory has accepted the add.
                SendAddRequest(request, conn);
                DoDeviceCreate(device, StatusOK);
            } catch (Exception ex) {
                DoDeviceCreate(device, ex.Message);
                throw;
            } finally {
                SetLastChangeForDirectory(DevicesOU);
            }
        }

        /// <summary>
        /// A changed parent moves the entry to that group. A changed attribute is replaced, or
        /// removed when the new value is empty.
        /// </summary>
        private void UpdateDevice(CognexDevice device, LDAPConnection conn) {
            // Stays null when the UID check or the lookup fails, so DeviceChange then gets a null
            // old device.
            CognexDevice oldDevice = null;
            try {
                if (string.IsNullOrEmpty(device.CognexUID)) {
                    throw new CDSException(CDSException.DEVICE_HAS_NO_VALID_UID);
                }
                oldDevice = SearchSingleDevice(GetIDFilter(device.CognexUID), conn);
                if (oldDevice == null) {
                    throw new CDSException((int)LdapResponseStatus.NoDevicesFound);
                }

                string dn = GetDeviceDN(device.CognexUID, conn);
                // object.Equals treats two nulls as equal. The move happens before any attribute
                // change.
                if (!object.Equals(device.ParentCognexUID, oldDevice.ParentCognexUID)) {
                    // Keeps the entry's own RDN (cognexUID=...) and changes only its parent.
                    SendModifyDNRequest(new ModifyDNRequest(dn, GetDeviceGroupDN(device.ParentCognexUID, conn), GetRDN(dn)), conn);
                    // Read again because the move changed the DN, and the modify request below
                    // must name the new one.
                    dn = GetDeviceDN(device.CognexUID, conn);
                }

                var oldAttributes = GetDeviceAttributes(oldDevice);
                List<DirectoryAttributeModification> modifications = new List<DirectoryAttributeModification>();
                foreach (var attribute in GetDeviceAttributes(device)) {
                    // Null and empty count as equal. For example, old Name "cam1" with new Name ""
                    // gives a Delete of cn, while an old null IpAddress with a new value gives a
                    // Replace, which LDAP treats as an add.
                    if (!string.Equals(attribute.Value ?? string.Empty, oldAttributes[attribute.Key] ?? string.Empty)) {
                        modifications.Add(GetDirectoryAttributeModification(attribute.Key, attribute.Value,
                            string.IsNullOrEmpty(attribute.Value) ? DirectoryAttributeOperation.Delete : DirectoryAttributeOperation.Replace));
                    }
                }

                // With no differences no request is sent, but the event still reports StatusOK and
                // the stamp still advances.
                if (modifications.Count > 0) {
                    SendModifyRequest(new ModifyRequest(dn, modifications.ToArray()), conn);
                }
                DoDeviceChange(oldDevice, device, StatusOK);
            } catch (Exception ex) {
                DoDeviceChange(oldDevice, device, ex.Message);
                throw;
            } finally {
                SetLastChangeForDirectory(DevicesOU);
            }
        }

        /// <summary>
        /// Returns null when nothing matches and throws TOO_MANY_RESULTS when more than one device
        /// matches.
        /// </summary>
        private CognexDevice SearchSingleDevice(string filter, LDAPConnection conn) {
            var devices = SearchDevices(filter, conn);
            if (devices.Count == 0)
                return null;
            if (devices.Count > 1)
                throw new CDSException(CDSException.TOO_MANY_RESULTS);
            return devices[0];
        }

        /// <summary>
        /// The parent UID is read from the parent entry, so each result costs one extra lookup.
        /// </summary>
        private List<CognexDevice> SearchDevices(string filter, LDAPConnection conn) {
            // Searches the whole subtree under ou=DeviceDirectory at the connection's suffix and
            // asks for all attributes.
            var searchRequest = new SearchRequest("ou=DeviceDirectory," + conn.Suffix, filter, SearchScope.Subtree, AllAttributes);
            var devices = new List<CognexDevice>();
            foreach (SearchResultEntry entry in SendSearchRequest(searchRequest, conn).Entries) {
                devices.Add(new CognexDevice {
                    CognexUID = GetAttributeFirstValue(entry.Attributes[CognexUIDAttribute]),
                    ParentCognexUID = GetAttribute(CognexUIDAttribute, GetParentDN(entry.DistinguishedName), conn),
                    Name = GetAttributeFirstValue(entry.Attributes[DeviceName]),
                    ProductType = GetAttributeFirstValue(entry.Attributes[ProductTypeAttribute]),
                    PhysicalAddress = GetAttributeFirstValue(entry.Attributes[PhysicalAddressAttribute]),
                    IpAddress = GetAttributeFirstValue(entry.Attributes[CognexIpAddress]),
                    CAThumbprint = GetAttributeFirstValue(entry.Attributes[CognexCAThumbprint])
                });
            }
            return devices;
        }

        /// <summary>
        /// These same keys decide what an add writes and what an update compares. A new device
        /// field needs an entry here and a mapping in SearchDevices.
        /// </summary>
        private Dictionary<string, string> GetDeviceAttributes(CognexDevice device) {
            return new Dictionary<string, string> {
                { DeviceName, device.Name },
                { ProductTypeAttribute, device.ProductType },
                { PhysicalAddressAttribute, device.PhysicalAddress },
                { CognexIpAddress, device.IpAddress },
                { CognexCAThumbprint, device.CAThumbprint }
            };
        }

        private string GetIDFilter(string id) {
            return "(&(objectclass=cognexDevice)(cognexUID=" + EscapeFilterValue(id) + "))";
        }

        private string GetDeviceDN(string id, LDAPConnection conn) {
            return GetDNForCognexUIDFiltered(id, DevicesOU, GetIDFilter(id), conn);
        }

        /// <summary>
        /// The parent must be a device group; otherwise this throws DEVICE_GROUP_HAS_NO_VALID_UID.
        /// </summary>
        private string GetDeviceGroupDN(string groupID, LDAPConnection conn) {
            string filter = "(&(objectclass=cognexDeviceGroup)(cognexUID=" + EscapeFilterValue(groupID) + "))";
            // A null or empty group ID skips the search and falls through to the throw below.
            string dn = string.IsNullOrEmpty(groupID) ? null : GetDNForCognexUIDFiltered(groupID, DevicesOU, filter, conn);
            if (dn == null) {
                throw new CDSException(CDSException.DEVICE_GROUP_HAS_NO_VALID_UID);
            }
            return dn;
        }

        /// <summary>
        /// Swallowing handler exceptions keeps them from replacing the original exception or from
        /// failing a write that succeeded.
        /// </summary>
        private void DoDeviceCreate(CognexDevice device, string status) {
            try {
                DeviceCreate?.Invoke(device, status);
            } catch (Exception) { }
        }

        private void DoDeviceChange(CognexDevice oldDevice, CognexDevice newDevice, string status) {
            try {
                DeviceChange?.Invoke(oldDevice, newDevice, status);
            } catch (Exception) { }
        }

        private void DoDeviceRemove(CognexDevice device, string status) {
            try {
                DeviceRemove?.Invoke(device, status);
            } catch (Exception) { }
        }

        /// <summary>
        /// A device's name is stored in the cn attribute.
        /// </summary>
        private const string DeviceName = "cn";
        /// <summary>
        /// The objectClass values written on every new device entry.
        /// </summary>
        private static readonly object[] DeviceObjectClasses = { "top", "cognexDevice" };
    }
}
