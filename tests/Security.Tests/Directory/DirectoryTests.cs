/*
 * Calls the LDAP client's managers directly against the seeded directory from the fixture: users,
 * local users, device groups, devices, password policy and backup. Each test checks a success path
 * and then the CDSException codes for refused calls, reading each code through Code. Since all
 * tests share one slapd, each test deletes what it adds or restores the policy in finally, and a
 * few checks rely on no other data being left behind.
 */
using System;
using System.Collections.Generic;
using System.DirectoryServices.Protocols;
using System.IO;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.ServiceBase.Internal.Models;
using Xunit;

namespace Security.Tests.Ldap
{
    /// <summary>
    /// The managers as the control service (010) calls them, against the seeded directory. Each
    /// test leaves the directory as it found it.
    /// </summary>
    [Collection("Directory")]
    public class DirectoryTests
    {
        private const string Suffix = "o=cognexRoot";
        private const string ManagePrivilege = "cn=NETWORKSERVER.MANAGE,cn=NETWORKSERVER,cn=ALL,ou=PrivilegeDirectory,o=cognexRoot";
        private readonly LDAPClient _client;

        public DirectoryTests(DirectoryFixture fixture)
        {
            _client = fixture.Client;
        }

        private static CognexPermission AdministratorOn(string entity)
        {
            return new CognexPermission { UserLevelRef = "Administrator", EntityRef = entity };
        }

        /// <summary>
        /// Fails unless the action throws a CDSException, and returns its MessageCDSID for
        /// comparison with the named constants.
        /// </summary>
        private static int Code(Action action)
        {
            return Assert.Throws<CDSException>(action).MessageCDSID;
        }

        [Fact]
        public void Users_AddFindPageSetPasswordsAndDelete()
        {
            var users = _client.UserManager;
            var user = new User { Login = "u.one", Password = "first1" };
            user.Permissions.Add(AdministratorOn("CognexNetworkServer"));
            // The add call assigns the UID to the user object, which later lines read.
            users.AddUpdateUsers(new List<User> { user });

            Assert.Equal("CognexNetworkServer", Assert.Single(users.GetUserByLogin("u.one").Permissions).EntityRef);
            Assert.Equal("u.one", users.GetUserByID(user.CognexUID).Login);
            // The first page, index zero, must contain the new user.
            Assert.Contains(users.GetUsersPage(0), u => u.Login == "u.one");

            // An administrative reset that needs no current password.
            users.SetPassword(new UserCredentials("u.one", "second2"));
            // The user's own change goes through the password policy (pwdMinLength 4).
            Assert.Throws<DirectoryOperationException>(() => users.SetUserPassword(new UserCredentials("u.one", "second2"), "abc"));
            users.SetUserPassword(new UserCredentials("u.one", "second2"), "third3");
            // Binding as the user with the new password proves that it was stored. The connection
            // is disposed at once.
            LDAPConnectionFactory.GetConnection(UserManager.GetUserDN("u.one", Suffix), "third3").Dispose();
            // The change time is compared by UTC date only.
            Assert.Equal(DateTime.UtcNow.Date, users.GetPasswordState("u.one").ChangedTime.Date);

            // A null permission list on an update counts as empty; an unknown UID is refused.
            user.Permissions = null;
            users.AddUpdateUsers(new List<User> { user });
            Assert.Empty(users.GetUserByLogin("u.one").Permissions);
            // An update with a UID that matches no entry is refused rather than treated as a new
            // user.
            Assert.Equal(CDSException.USER_HAS_NO_VALID_UID, Code(() => users.AddUpdateUsers(new List<User> { new User { CognexUID = "no-such-user", Login = "u.none" } })));

            users.DeleteUser(user.CognexUID);
            Assert.Null(users.GetUserByLogin("u.one"));
            // A second delete of the same UID is refused with ENTRY_TO_DELETE_NOT_FOUND.
            Assert.Equal(CDSException.ENTRY_TO_DELETE_NOT_FOUND, Code(() => users.DeleteUser(user.CognexUID)));
        }

        [Fact]
        public void LocalUsers_RefuseMoreThanTheLimitAndADirectoryUsersLogin()
        {
            var localUsers = _client.LocalUserManager;
            var batch = new List<LocalUser>();
            // Fills exactly the allowed number of local users in one batch.
            for (int i = 0; i < SolutionConfiguration.MAX_LOCAL_USER_COUNT; i++)
            {
                batch.Add(new LocalUser { Login = "local" + i, Password = "pw" });
            }
            batch[0].Permissions.Add(AdministratorOn("CognexNetworkServer"));
            try
            {
                // The whole batch fits within the limit.
                localUsers.AddUpdateLocalUsers(batch);
                Assert.Single(localUsers.GetLocalUserByLogin("local0").Permissions);
                // One more local user beyond the limit is refused with
                // LOCAL_USER_MAX_COUNT_EXCEEDED.
                Assert.Equal(CDSException.LOCAL_USER_MAX_COUNT_EXCEEDED, Code(() => localUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "local9" } })));
                // A local user may not take the login of a directory user.
                Assert.Equal(CDSException.USER_WITH_THAT_NAME_EXISTS, Code(() => localUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "adminserver" } })));

                // A null permission list on an update counts as empty; unknown UIDs are refused.
                batch[0].Permissions = null;
                localUsers.AddUpdateLocalUsers(new List<LocalUser> { batch[0] });
                Assert.Empty(localUsers.GetLocalUserByLogin("local0").Permissions);
                Assert.Equal(CDSException.USER_HAS_NO_VALID_UID, Code(() => localUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { CognexUID = "no-such-user", Login = "local.none" } })));
                // Deleting an unknown UID is refused with ENTRY_TO_DELETE_NOT_FOUND.
                Assert.Equal(CDSException.ENTRY_TO_DELETE_NOT_FOUND, Code(() => localUsers.DeleteLocalUser("no-such-user")));
            }
            finally
            {
                // Deletes every local user, whatever its name, so the limit is free for later
                // tests.
                localUsers.GetLocalUsers().ForEach(u => localUsers.DeleteLocalUser(u.CognexUID));
            }
        }

        [Fact]
        public void DeviceGroups_MoveRenameKeepTheRootAndDeleteTheSubtreeWithItsPermissions()
        {
            var groups = _client.DeviceGroupManager;
            var hall = new CognexDeviceGroup { Name = "Hall", ParentCognexUID = "DeviceDirectory" };
            var line = new CognexDeviceGroup { Name = "Line", ParentCognexUID = "DeviceDirectory" };
            groups.AddUpdateDeviceGroups(new List<CognexDeviceGroup> { hall, line });
            // Moving the group under another group and renaming it happen in one update, keyed on
            // the UID assigned by the add.
            line.ParentCognexUID = hall.CognexUID;
            line.Name = "Line 1";
            groups.AddUpdateDeviceGroups(new List<CognexDeviceGroup> { line });

            var moved = groups.GetDeviceGroupByName("Line 1");
            // The moved group keeps its UID and reports its new parent.
            Assert.Equal((line.CognexUID, hall.CognexUID), (moved.CognexUID, moved.ParentCognexUID));
            // The root device group cannot be deleted.
            Assert.Equal(CDSException.ROOT_DEVICE_DIRECTORY_CAN_NOT_BE_DELETED, Code(() => groups.DeleteDeviceGroup(groups.GetRootDeviceGroup().CognexUID)));
            // An update with an unknown UID is refused with DEVICE_GROUP_HAS_NO_VALID_UID.
            Assert.Equal(CDSException.DEVICE_GROUP_HAS_NO_VALID_UID, Code(() => groups.AddUpdateDeviceGroups(new List<CognexDeviceGroup> { new CognexDeviceGroup { CognexUID = "no-such-group", Name = "Yard", ParentCognexUID = "DeviceDirectory" } })));

            var device = new CognexDevice { Name = "cam-a", ParentCognexUID = line.CognexUID };
            _client.DeviceManager.AddUpdateDevices(new List<CognexDevice> { device });
            var user = new User { Login = "u.devices", Password = "secret" };
            // A permission on the device, which is removed when its group's subtree is deleted.
            user.Permissions.Add(AdministratorOn(device.CognexUID));
            _client.UserManager.AddUpdateUsers(new List<User> { user });

            // Deleting the top group removes the nested group, the device inside it and the user's
            // permission on that device.
            groups.DeleteDeviceGroup(hall.CognexUID);
            Assert.Null(groups.GetDeviceGroupByID(line.CognexUID));
            Assert.Equal(CDSException.ENTRY_TO_DELETE_NOT_FOUND, Code(() => groups.DeleteDeviceGroup(hall.CognexUID)));
            Assert.Null(_client.DeviceManager.GetDeviceByID(device.CognexUID));
            Assert.Empty(_client.UserManager.GetUserByLogin("u.devices").Permissions);
            // Only the user is left to clean up.
            _client.UserManager.DeleteUser(user.CognexUID);
        }

        [Fact]
        public void Devices_AddUpdateMoveAndDelete()
        {
            var devices = _client.DeviceManager;
            var device = new CognexDevice { Name = "cam-1", ProductType = "Reader", IpAddress = "10.0.0.5", ParentCognexUID = "DeviceDirectory" };
            devices.AddUpdateDevices(new List<CognexDevice> { device });
            var dock = new CognexDeviceGroup { Name = "Dock", ParentCognexUID = "DeviceDirectory" };
            _client.DeviceGroupManager.AddUpdateDeviceGroups(new List<CognexDeviceGroup> { dock });

            var update = devices.GetDeviceByName("cam-1");
            update.IpAddress = "10.0.0.6";
            // A null product type on the update clears the stored value.
            update.ProductType = null;
            update.ParentCognexUID = dock.CognexUID;
            // Moves the device to the new group and changes its fields in one call.
            devices.UpdateDevice(update);

            // Assert.Single requires that this is the only device in the directory.
            var stored = Assert.Single(devices.GetDevices());
            Assert.Equal((device.CognexUID, "10.0.0.6", null, dock.CognexUID), (stored.CognexUID, stored.IpAddress, stored.ProductType, stored.ParentCognexUID));
            devices.DeleteDevice(device.CognexUID);
            Assert.Null(devices.GetDeviceByID(device.CognexUID));
            // The device is deleted first, so the group it used is removed afterwards.
            _client.DeviceGroupManager.DeleteDeviceGroup(dock.CognexUID);
        }

        [Fact]
        public void PasswordPolicy_ItsLockoutRecordsFailedBinds()
        {
            var security = _client.SecurityManager;
            var original = security.GetPasswordPolicy();
            // Changes a clone, so the policy read at the start can be written back.
            var policy = original.Clone();
            policy.Lockout = true;
            // Three allowed failures, so the single wrong bind below records a failure without
            // locking the administrator out.
            policy.MaxFailure = 3;
            security.SetPasswordPolicy(policy);
            try
            {
                // A bind with a wrong password fails as an LdapException.
                Assert.Throws<LdapException>(() => LDAPConnectionFactory.GetConnection(UserManager.GetUserDN("adminserver", Suffix), "wrong"));
                // With lockout on, exactly one failure time is recorded for the administrator.
                Assert.Single(_client.UserManager.GetPasswordState("adminserver").FailureTime);
            }
            finally
            {
                security.SetPasswordPolicy(original);
            }
        }

        [Fact]
        public void Backup_EmptyDirectoryThenRestoreBringsTheDataBack()
        {
            var backup = new BackupManager();
            var stream = new MemoryStream();
            // The backup is written into memory.
            backup.Backup(stream, "1.0");
            backup.EmptyDirectory();
            // With the directory empty, a user lookup throws a DirectoryException or a subtype of
            // it.
            Assert.ThrowsAny<DirectoryException>(() => _client.UserManager.GetUserByLogin("adminserver"));

            // A new stream over the same bytes starts at position zero, so the restore reads the
            // whole backup.
            backup.Restore(new MemoryStream(stream.ToArray()));
            // The administrator comes back with its single Administrator permission.
            Assert.Equal("Administrator", Assert.Single(_client.UserManager.GetUserByLogin("adminserver").Permissions).UserLevelRef);
            // Binding with the administrator's password shows that its credentials were restored
            // too.
            LDAPConnectionFactory.GetConnection(UserManager.GetUserDN("adminserver", Suffix), "adminserver").Dispose();
        }
    }
}
