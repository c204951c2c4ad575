/*
 * Drives the running control service end to end, mostly through the shared client from the
 * fixture, and sometimes through raw HTTP requests that skip that client. The client sends the
 * credentials held in the static Session, which normally hold the built-in administrator. Tests
 * that need another identity swap them through As, which puts the administrator back afterwards.
 * Every test in the collection shares one service and one directory, so tests that add users,
 * levels, privileges, products, devices, settings or backups remove or restore them, often in a
 * finally block. Refused and Send turn a refused request into its HTTP status code so that a test
 * can assert on it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Cognex.NetworkServer.Configuration.Common;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.ServiceBase.Internal.Models;
using Xunit;

namespace Security.Tests.ControlService
{
    /// <summary>
    /// The running control service through CDSClient, as the administrator client and the manager
    /// reach it. Each test leaves the directory as it found it.
    /// </summary>
    [Collection("ControlService")]
    public class ControlServiceTests
    {
        /// <summary>
        /// DN of a privilege that the service accepts, used as the valid entry when a user level is
        /// built.
        /// </summary>
        private const string ManagePrivilege = "cn=NETWORKSERVER.MANAGE,cn=NETWORKSERVER,cn=ALL,ou=PrivilegeDirectory,o=cognexRoot";
        /// <summary>
        /// Kept for the AdminGui folder, which the help test writes into.
        /// </summary>
        private readonly ControlServiceFixture _fixture;
        /// <summary>
        /// One client object shared by all tests, so its credentials come from the static Session
        /// rather than from this field.
        /// </summary>
        private readonly IControlServiceClient _client;

        public ControlServiceTests(ControlServiceFixture fixture)
        {
            _fixture = fixture;
            _client = fixture.Client;
        }

        /// <summary>
        /// Fails the test unless the call throws a WebException, then returns the status code of
        /// the response attached to it. An exception with no response, such as a connection
        /// failure, also fails the test.
        /// </summary>
        private static HttpStatusCode Refused(Action call)
        {
            return ((HttpWebResponse)Assert.Throws<WebException>(call).Response).StatusCode;
        }

        /// <summary>
        /// Swaps the static credentials that the client sends for the duration of one call. The
        /// finally block restores the administrator even when an assertion inside the call throws,
        /// so later tests never run as the temporary user.
        /// </summary>
        private static void As(string user, string password, Action call)
        {
            Session.UserName = user;
            Session.Password = password;
            try
            {
                call();
            }
            finally
            {
                Session.UserName = "adminserver";
                Session.Password = "adminserver";
            }
        }

        /// <summary>
        /// The status of a request as the user sends it, without CDSClient.
        /// </summary>
        private static HttpStatusCode Send(string method, string url, string contentType = null, string body = null)
        {
            // Builds the request by hand, so each header and body choice here is what the service
            // sees, with no client-side serialization.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Credentials = new NetworkCredential("adminserver", "adminserver");
            // Lets the credentials go out on later requests to the same URI without waiting for a
            // new challenge.
            request.PreAuthenticate = true;
            request.ContentType = contentType;
            // A null body writes nothing. An empty string sets a zero content length and opens and
            // closes an empty request stream, which is the case the local user delete test needs.
            if (body != null)
            {
                var bytes = Encoding.UTF8.GetBytes(body);
                request.ContentLength = bytes.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(bytes, 0, bytes.Length);
                }
            }
            try
            {
                // A success status is read from the response here. The using block disposes the
                // response, which frees the connection for the next call.
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode;
                }
            }
            catch (WebException e) when (e.Response != null)
            {
                return ((HttpWebResponse)e.Response).StatusCode;
            }
        }

        /// <summary>
        /// The administrator's session must hold exactly these four privileges. Both sides are
        /// sorted, so the order in which the service lists them does not matter.
        /// </summary>
        [Fact]
        public void Login_AdminserverGetsItsPrivileges()
        {
            var user = _client.Session.GetSession("adminserver");
            Assert.Equal("adminserver", user.UserName);
            Assert.Equal(new[] { PrivilegeTree.CNS, PrivilegeTree.CDSMANAGE, PrivilegeTree.CDSACCOUNTMANAGEMENT, PrivilegeTree.CDSSERVERSETTINGS }.OrderBy(p => p),
                user.Privileges.OrderBy(p => p));
        }

        [Fact]
        public void Login_WrongPasswordIsRefused()
        {
            // Only the password in Session is wrong. The service must answer 401 rather than
            // return a session.
            As("adminserver", "wrong", () => Assert.Equal(HttpStatusCode.Unauthorized, Refused(() => _client.Session.GetSession("adminserver"))));
        }

        /// <summary>
        /// One user gets the Administrator level on the server entity and the other gets no
        /// permission, so the test can compare what each one may do.
        /// </summary>
        [Fact]
        public void Users_AddWithAPermissionReadBackDelete_AndAUserWithoutTheRoleIsRefused()
        {
            var user = new User { Login = "u.rest", Surname = "Rest", Password = "restpw1" };
            user.Permissions.Add(new CognexPermission { UserLevelRef = "Administrator", EntityRef = "CognexNetworkServer" });
            var plain = new User { Login = "u.plain", Surname = "Plain", Password = "plainpw1" };
            // Both users go in one call, which also checks that a batch add stores every entry.
            _client.Users.AddUpdateUsers(new List<User> { user, plain });
            try
            {
                var stored = _client.Users.GetUserByLogin("u.rest");
                // Single requires exactly one stored permission, and the tuple checks its level
                // and entity together.
                Assert.Equal(("Administrator", "CognexNetworkServer"), (stored.Permissions.Single().UserLevelRef, stored.Permissions.Single().EntityRef));
                // Logged in as the new user, the Administrator level on the server entity shows up
                // as the account management privilege in the user's own session.
                As("u.rest", "restpw1", () => Assert.Contains(PrivilegeTree.CDSACCOUNTMANAGEMENT, _client.Session.GetSession("u.rest").Privileges));
                As("u.plain", "plainpw1", () =>
                {
                    // A user without permissions can log in but holds no privileges.
                    Assert.Empty(_client.Session.GetSession("u.plain").Privileges);
                    // Listing users is then refused with 403 (authenticated but not allowed), not
                    // 401.
                    Assert.Equal(HttpStatusCode.Forbidden, Refused(() => _client.Users.GetUsers()));
                });
            }
            finally
            {
                // Runs as the administrator again because As has restored Session. It removes
                // every user whose login starts with "u.", so users left by an earlier failed run
                // are cleared as well.
                _client.Users.GetUsers().Where(u => u.Login.StartsWith("u.")).ToList().ForEach(u => _client.Users.DeleteUser(u.CognexUID));
            }
            // Checked after cleanup: a lookup of a deleted login returns null rather than
            // throwing.
            Assert.Null(_client.Users.GetUserByLogin("u.rest"));
        }

        [Fact]
        public void Users_ReadByLoginOnTheBaseAddressWithoutItsSlash()
        {
            // WebClient with explicit credentials, so the request bypasses the client and Session
            // entirely.
            var client = new WebClient { Credentials = new NetworkCredential("adminserver", "adminserver") };
            // The path has no slash after Users. The check is a substring of the JSON body, so
            // field order and other fields do not matter.
            Assert.Contains("\"Login\":\"adminserver\"", client.DownloadString(ControlServiceFixture.Secure + "/Users?login=adminserver"));
        }

        [Fact]
        public void Users_OwnPasswordChangedThenLoggedInWithIt_AWrongCurrentPasswordIsRefused()
        {
            // The user starts with no permissions, since changing one's own password must not need
            // any.
            _client.Users.AddUpdateUsers(new List<User> { new User { Login = "u.own", Surname = "Own", Password = "ownpw1" } });
            try
            {
                // The change is made while authenticated with the old password, and that same old
                // password is passed as the current one.
                As("u.own", "ownpw1", () => _client.Users.SetUserPassword(new UserCredentials("u.own", "ownpw1"), "ownpw2"));
                // Logging in with the new password proves that the change was stored.
                As("u.own", "ownpw2", () =>
                {
                    Assert.Equal("u.own", _client.Session.GetSession("u.own").UserName);
                    // A wrong current password must fail. Any exception type is accepted.
                    Assert.ThrowsAny<Exception>(() => _client.Users.SetUserPassword(new UserCredentials("u.own", "wrong"), "ownpw3"));
                    // The session still works with the second password, so the refused change left
                    // it in place.
                    Assert.Equal("u.own", _client.Session.GetSession("u.own").UserName);
                });
            }
            finally
            {
                // Looked up by login because the add call's UID is not kept, and run in finally so
                // the user is removed even when an assertion fails.
                _client.Users.DeleteUser(_client.Users.GetUserByLogin("u.own").CognexUID);
            }
        }

        [Fact]
        public void Requests_AnUnreadableBodyIsRefusedAndTheServiceAnswersTheNext()
        {
            // The JSON is well formed, but its Privileges entries are plain strings where the
            // service expects privilege objects. The service must answer 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", ControlServiceFixture.Secure + "/Products/", "application/json", "[{\"Name\":\"p\",\"Privileges\":[\"X\"]}]"));
            // Text that is not JSON at all gets the same 500.
            Assert.Equal(HttpStatusCode.InternalServerError, Send("POST", ControlServiceFixture.Secure + "/Products/", "application/json", "not json"));
            // A following GET must still succeed, which shows that the failed reads did not stop
            // the service or leave it unable to answer.
            Assert.Equal(HttpStatusCode.OK, Send("GET", ControlServiceFixture.Secure + "/Products/"));
        }

        [Fact]
        public void LocalUsers_DeletedByAPostWithoutABody()
        {
            // Read back by login to learn the UID that the delete URL needs.
            _client.LocalUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "local.post", Password = "pw" } });
            var stored = _client.LocalUsers.GetLocalUserByLogin("local.post");
            // A POST with an empty but present body. An empty string rather than null makes Send
            // send a zero-length body.
            Assert.Equal(HttpStatusCode.OK, Send("POST", ControlServiceFixture.Secure + "/LocalUsers/delete/" + stored.CognexUID, null, ""));
            // A lookup by the deleted UID returns null.
            Assert.Null(_client.LocalUsers.GetLocalUserByID(stored.CognexUID));
        }

        [Fact]
        public void LocalUsers_AddReadDelete_AndTheServersCDSExceptionComesBack()
        {
            // The login clashes with the built-in administrator, and the client rethrows the
            // service's refusal as a CDSException.
            var refused = Assert.Throws<CDSException>(() => _client.LocalUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "adminserver" } }));
            // The server's error code survives the trip through HTTP in MessageCDSID.
            Assert.Equal(CDSException.USER_WITH_THAT_NAME_EXISTS, refused.MessageCDSID);
            _client.LocalUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "local.rest", Password = "pw" } });
            var stored = _client.LocalUsers.GetLocalUserByLogin("local.rest");
            // Deleted by UID straight away, so this test leaves no local user behind.
            _client.LocalUsers.DeleteLocalUser(stored.CognexUID);
            Assert.Null(_client.LocalUsers.GetLocalUserByID(stored.CognexUID));
        }

        [Fact]
        public void UserLevels_AddRenameRefuseAnUnknownPrivilegeAndDelete()
        {
            // A null privilege list counts as empty, on the add and on the update.
            _client.UserLevels.AddUpdateUserLevels(new List<UserLevel> { new UserLevel { Name = "Operator", LoginTimeout = 60, PrivilegesModify = new List<string> { ManagePrivilege }, PrivilegesVisible = null } });
            // Read back to get the UID the service assigned. The later update and delete are keyed
            // on that UID.
            var level = _client.UserLevels.GetUserLevelByName("Operator");
            // The name, timeout and visible list change on the same object, so the add-or-update
            // call renames the existing level instead of adding a new one.
            level.Name = "Operators";
            level.LoginTimeout = 120;
            level.PrivilegesVisible = null;
            _client.UserLevels.AddUpdateUserLevels(new List<UserLevel> { level });

            var stored = _client.UserLevels.GetUserLevelByName("Operators");
            // The renamed level keeps its UID and takes the new timeout.
            Assert.Equal((level.CognexUID, 120), (stored.CognexUID, stored.LoginTimeout));
            Assert.Equal(new[] { ManagePrivilege }, stored.PrivilegesModify);
            // A null visible list on the update is stored as an empty list.
            Assert.Empty(stored.PrivilegesVisible);

            // Adds a privilege DN that does not exist to the list read back from the service.
            level.PrivilegesModify.Add("cn=NONE,cn=ALL,ou=PrivilegeDirectory,o=cognexRoot");
            // The whole update is refused with PRIVILEGE_DOES_NOT_EXIST.
            Assert.Equal(CDSException.PRIVILEGE_DOES_NOT_EXIST, Assert.Throws<CDSException>(() => _client.UserLevels.AddUpdateUserLevels(new List<UserLevel> { level })).MessageCDSID);

            _client.UserLevels.DeleteUserLevel(stored.CognexUID);
            Assert.Null(_client.UserLevels.GetUserLevelByID(stored.CognexUID));
            // Deleting the same UID again is refused with ENTRY_TO_DELETE_NOT_FOUND rather than
            // ignored.
            Assert.Equal(CDSException.ENTRY_TO_DELETE_NOT_FOUND, Assert.Throws<CDSException>(() => _client.UserLevels.DeleteUserLevel(stored.CognexUID)).MessageCDSID);
        }

        [Fact]
        public void Privileges_AddUpdateRefuseADuplicateAndKeepAll()
        {
            // A custom privilege is added under the NETWORKSERVER branch and found again by name
            // to get its UID.
            _client.Privileges.AddUpdatePrivileges(new List<CognexPrivilege> { new CognexPrivilege { Name = "NETWORKSERVER.REST", ParentCognexUID = "NETWORKSERVER" } });
            var privilege = _client.Privileges.GetPrivilegeByName("NETWORKSERVER.REST");
            // Setting the custom flag while nulling both text lists shows that an update keyed on
            // the UID can change the flags with no names or descriptions.
            privilege.Flags = CognexPrivilege.CustomFlag;
            privilege.PrivilegeNames = privilege.PrivilegeDescriptions = null;
            _client.Privileges.AddUpdatePrivileges(new List<CognexPrivilege> { privilege });

            var stored = _client.Privileges.GetPrivilegeByName("NETWORKSERVER.REST");
            // UID, parent and flags are compared together after the update.
            Assert.Equal((privilege.CognexUID, "NETWORKSERVER", CognexPrivilege.CustomFlag), (stored.CognexUID, stored.ParentCognexUID, stored.Flags));
            // Adding a second privilege with the same name and parent is refused. Only the
            // exception type is checked, not its code.
            Assert.Throws<CDSException>(() => _client.Privileges.AddUpdatePrivileges(new List<CognexPrivilege> { new CognexPrivilege { Name = "NETWORKSERVER.REST", ParentCognexUID = "NETWORKSERVER" } }));
            // The root privilege is locked. The error code comes from the DBErrors enum cast to
            // int, so it is compared as a number.
            Assert.Equal((int)CentralizedDataStore.DBErrors.DB_E_PRIVILEGELOCKED, Assert.Throws<CDSException>(() => _client.Privileges.DeletePrivilege("ALL")).MessageCDSID);

            // Removes the custom privilege so that later tests see the seeded tree.
            _client.Privileges.DeletePrivilege(stored.CognexUID);
            Assert.Null(_client.Privileges.GetPrivilegeByID(stored.CognexUID));
        }

        [Fact]
        public void Products_AddWithAReleaseAndAPrivilegeThenDelete()
        {
            // UTC kind, so converting both sides to universal time compares the same instant
            // whatever the local zone.
            var date = new DateTime(2024, 5, 6, 7, 8, 9, DateTimeKind.Utc);
            // One product carries a nested release and a nested privilege, and all three are
            // created in a single call.
            var product = new CognexProduct { Name = "Reader", SupportedFeatures = new List<string> { "Permissions" } };
            product.Releases.Add(new CognexProductRelease { Name = "R1", ProductVersion = "1.0", ProductDate = date });
            product.Privileges.Add(new CognexPrivilege { Name = "READER.RUN", ParentCognexUID = "ALL" });
            _client.Products.AddUpdateProducts(new List<CognexProduct> { product });

            var stored = _client.Products.GetProductByName("Reader");
            // Array equality checks both the contents and the count of the stored features.
            Assert.Equal(new[] { "Permissions" }, stored.SupportedFeatures);
            // Assert.Single both requires exactly one stored release and returns it for the next
            // check.
            var release = Assert.Single(stored.Releases);
            Assert.Equal(("R1", "1.0", date.ToUniversalTime()), (release.Name, release.ProductVersion, release.ProductDate.ToUniversalTime()));
            // The nested privilege is also readable as a privilege of its own, with the parent
            // given in the product.
            var privilege = _client.Privileges.GetPrivilegeByName("READER.RUN");
            Assert.Equal("ALL", privilege.ParentCognexUID);

            // Null lists leave releases and privileges as they are and remove the features; a
            // renamed release keeps its UID.
            stored.SupportedFeatures = null;
            // The object just read back is sent again with all three lists null.
            stored.Releases = null;
            stored.Privileges = null;
            _client.Products.AddUpdateProducts(new List<CognexProduct> { stored });
            var updated = _client.Products.GetProductByName("Reader");
            // Features become empty, while the releases stay as they were, as the next lines rely
            // on.
            Assert.Empty(updated.SupportedFeatures);
            // Renames the one surviving release in place on the read-back copy.
            updated.Releases[0].Name = "R2";
            _client.Products.AddUpdateProducts(new List<CognexProduct> { updated });
            var renamed = Assert.Single(_client.Products.GetProductByName("Reader").Releases);
            // The renamed release still has the UID of the one first created, so it was updated,
            // not replaced.
            Assert.Equal(("R2", release.CognexUID), (renamed.Name, renamed.CognexUID));

            // The product is deleted by the UID that was read back.
            _client.Products.DeleteProduct(stored.CognexUID);
            Assert.Null(_client.Products.GetProductByID(stored.CognexUID));
            // A second delete of the same UID is refused with ENTRY_TO_DELETE_NOT_FOUND.
            Assert.Equal(CDSException.ENTRY_TO_DELETE_NOT_FOUND, Assert.Throws<CDSException>(() => _client.Products.DeleteProduct(stored.CognexUID)).MessageCDSID);
            // The product's privilege is removed on its own as the last cleanup step.
            _client.Privileges.DeletePrivilege(privilege.CognexUID);
        }

        [Fact]
        public void DeviceGroupAndDevice_AddedThroughTheSecureNodeAreReadFromTheManageNode()
        {
            // The group is created directly under the device directory root.
            _client.DeviceGroups.AddUpdateDeviceGroups(new List<CognexDeviceGroup> { new CognexDeviceGroup { Name = "Hall", ParentCognexUID = "DeviceDirectory" } });
            var group = _client.DeviceGroups.GetDeviceGroupByName("Hall");
            // Adding and deleting devices go through the IDevicesSecure view of the same client,
            // while reads use the plain Devices member.
            var devices = (IDevicesSecure)_client.Devices;
            devices.AddUpdateDevices(new List<CognexDevice> { new CognexDevice { Name = "cam-rest", IpAddress = "10.0.0.7", ParentCognexUID = group.CognexUID } });
            try
            {
                // A separate client on the manage node reads the device written through the secure
                // node, so both nodes reach the same directory data.
                var device = new CDSClient(ControlServiceFixture.Manage).Devices.GetDeviceByName("cam-rest");
                // The address and the parent group must come across that second node unchanged.
                Assert.Equal(("10.0.0.7", group.CognexUID), (device.IpAddress, device.ParentCognexUID));
                devices.DeleteDevice(device.CognexUID);
                // A lookup by the deleted UID returns null.
                Assert.Null(_client.Devices.GetDeviceByID(device.CognexUID));
            }
            finally
            {
                // Runs even when the device checks fail, so the group never outlives the test.
                _client.DeviceGroups.DeleteDeviceGroup(group.CognexUID);
            }
        }

        [Fact]
        public void ServiceConfig_WrittenAndReadBack()
        {
            // The current settings are kept untouched so they can be written back at the end.
            var original = _client.ServiceConfigurator.GetServiceConfig();
            // Changes are made on a clone, so original still holds what to restore.
            var config = original.Clone();
            config.PasswordRequiredComplexity = PasswordComplexityLevel.Medium;
            // Two more than the current length, so the stored value always differs from what was
            // there before, whatever the starting setting.
            config.PasswordRequiredLength = original.PasswordRequiredLength + 2;
            // The host is kept only while auditing is or was on.
            config.AuditClientEnabled = true;
            config.AuditServerHost = "127.0.0.1";
            config.AuditServerPort = 5753;
            _client.ServiceConfigurator.SetServiceConfig(config);
            try
            {
                var stored = _client.ServiceConfigurator.GetServiceConfig();
                // All five changed values are compared in one tuple, so a single assertion shows
                // which ones did not persist.
                Assert.Equal((PasswordComplexityLevel.Medium, original.PasswordRequiredLength + 2, true, "127.0.0.1", 5753),
                    (stored.PasswordRequiredComplexity, stored.PasswordRequiredLength, stored.AuditClientEnabled, stored.AuditServerHost, stored.AuditServerPort));
            }
            finally
            {
                // Writes the original settings back even when an assertion fails.
                _client.ServiceConfigurator.SetServiceConfig(original);
            }
        }

        [Fact]
        public void LdapConfig_WrittenRestartsSlapdAndReadsBack()
        {
            // The directory server records its process id in this file under the service's root
            // folder.
            var pidFile = Path.Combine(CommonConfig.RootFolder, "slapd.pid");
            // Read before the change so that a restart can be detected by a different id.
            var pid = File.ReadAllText(pidFile);
            var original = _client.ServiceConfigurator.GetLDAPConfig();
            // The reported port must be the expected one before anything is changed.
            Assert.Equal(52442, original.Port);
            // Fetched a second time so that original stays an unmodified copy for the restore.
            var config = _client.ServiceConfigurator.GetLDAPConfig();
            // Flipping the flag guarantees the written value differs from the stored one.
            config.EnableDeviceGroups = !config.EnableDeviceGroups;
            _client.ServiceConfigurator.SetLDAPConfig(config);
            try
            {
                Assert.Equal(config.EnableDeviceGroups, _client.ServiceConfigurator.GetLDAPConfig().EnableDeviceGroups);
                // A new process id shows that writing the directory configuration restarted the
                // directory server.
                Assert.NotEqual(pid, File.ReadAllText(pidFile));
                // The directory must answer again after the restart.
                Assert.NotNull(_client.Users.GetUserByLogin("adminserver"));
            }
            finally
            {
                // Puts the flag back, even when an assertion fails.
                _client.ServiceConfigurator.SetLDAPConfig(original);
            }
        }

        [Fact]
        public void Backups_MadeListedRestoredDeleted()
        {
            // Requires that no backup exists beforehand, since Assert.Single expects exactly this
            // one.
            _client.ServiceConfigurator.Backup();
            var backup = Assert.Single(_client.ServiceConfigurator.GetBackups());
            // This local user exists only after the backup was made.
            _client.LocalUsers.AddUpdateLocalUsers(new List<LocalUser> { new LocalUser { Login = "local.after", Password = "pw" } });
            // Restoring removes data added after the backup, while the seeded administrator
            // remains.
            _client.ServiceConfigurator.Restore(backup);
            Assert.Null(_client.LocalUsers.GetLocalUserByLogin("local.after"));
            Assert.NotNull(_client.Users.GetUserByLogin("adminserver"));
            // Deleting the backup leaves the list empty, as the next test run needs.
            _client.ServiceConfigurator.DeleteBackups(new List<string> { backup });
            Assert.Empty(_client.ServiceConfigurator.GetBackups());
        }

        [Fact]
        public void UserImport_CountsThePagesOfTheSecondDirectory()
        {
            // Connects to the second directory that the fixture serves on ImportPort. The
            // attributes map that directory's entries to login, surname and given name.
            var import = new UserImportConnectionConfig
            {
                Host = "127.0.0.1", Port = ControlServiceFixture.ImportPort, User = "cn=admin,dc=example,dc=com", Password = "importPassword",
                SearchBase = "ou=People,dc=example,dc=com", LoginAttribute = "sAMAccountName", SurnameAttribute = "sn", GivenNameAttribute = "givenName"
            };
            // All entries fit on one page.
            Assert.Equal(1, _client.UserImporter.GetUsersPageCount(import));
            // Page indexes start at zero. Logins are sorted because the directory returns entries
            // in no fixed order.
            Assert.Equal(new[] { "alee", "broe", "cdoe" }, _client.UserImporter.GetUsersPage(import, 0).Select(u => u.Login).OrderBy(l => l));
        }

        [Fact]
        public void Help_ServesItsFiles()
        {
            // The test file goes into the administrator GUI's Help folder so that the service can
            // serve it as a static file.
            var file = Path.Combine(_fixture.AdminGui, "Help", "security-tests.html");
            File.WriteAllText(file, "help text");
            try
            {
                // Fetched over HTTPS, and the body must match byte for byte.
                Assert.Equal("help text", new WebClient().DownloadString("https://127.0.0.1:52443/Help/security-tests.html"));
            }
            finally
            {
                // Removed in finally so that the Help folder is left as it was.
                File.Delete(file);
            }
        }

        [Fact]
        public void CertificateInstaller_DownloadedByItsEscapedName()
        {
            var client = new WebClient();
            // The spaces in the file name are percent-encoded in the path, and the service must
            // decode them to find the file.
            client.DownloadData("http://127.0.0.1:52445/cert-install/Cognex%20Certificate%20Authority%20Installer.exe");
            // Only the start of the header is fixed: the decoded name followed by an underscore.
            // The rest of the file name is not checked.
            Assert.StartsWith("attachment;filename=\"Cognex Certificate Authority Installer_", client.ResponseHeaders["content-disposition"]);
        }

        [Fact]
        public void AdministratorClient_ItsPageIsServedOnTheSecureNode()
        {
            // The page needs no credentials.
            var page = new WebClient().DownloadString(ControlServiceFixture.Secure + "/Administrator/");
            // The page references the client package, and the package's address parameter is
            // present.
            Assert.Contains("ClientBin/Cognex.NetworkServer.Administrator.Client.xap", page);
            Assert.Contains("address=", page);
        }

        [Fact]
        public void CertificateResponder_AnswersJsonp()
        {
            // JSONP: the callback name from the query string wraps the result object, so the whole
            // body is compared exactly.
            Assert.Equal("probe({result:'OK'});", new WebClient().DownloadString(ControlServiceFixture.Secure + "/CertificateResponder/?callback=probe"));
        }

        [Fact]
        public void Audit_MessagesReachTheAuditServerWhileAuditingIsOn()
        {
            // Port 0 lets the operating system choose a free port, which is read back from
            // LocalEndpoint when the settings are written.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Written by the server task and read by the test thread.
            var received = new StringBuilder();
            // The sender drops a message from its queue once the server answers a byte; after
            // "Audit ENABLED" this server stops answering, as one stuck on its database would.
            var server = Task.Run(() =>
            {
                // Accepts one connection only, since a single sender is expected.
                using (var connection = listener.AcceptTcpClient())
                {
                    var stream = connection.GetStream();
                    var buffer = new byte[8192];
                    int count;
                    // Reads until the sender closes the connection or the listener is stopped.
                    while ((count = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        // The lock serializes appends from the server task.
                        lock (received)
                        {
                            received.Append(Encoding.UTF8.GetString(buffer, 0, count));
                        }
                        // Each read is acknowledged with one byte until the enable record has
                        // arrived. After that the server stays silent, which is the stuck case
                        // this test covers.
                        if (!received.ToString().Contains("Audit ENABLED"))
                        {
                            stream.WriteByte(1);
                        }
                    }
                }
            });

            // Keeps the current settings so they can be restored, and changes a clone.
            var original = _client.ServiceConfigurator.GetServiceConfig();
            var config = original.Clone();
            config.AuditClientEnabled = true;
            config.AuditServerHost = "127.0.0.1";
            // Points auditing at the local listener's chosen port.
            config.AuditServerPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            _client.ServiceConfigurator.SetServiceConfig(config);
            try
            {
                // The sender connects on its first tick, a minute after it starts.
                var deadline = DateTime.Now.AddSeconds(90);
                // Polls every tenth of a second until the enable record appears or the deadline
                // passes.
                while (!received.ToString().Contains("Audit ENABLED") && DateTime.Now < deadline)
                {
                    Thread.Sleep(100);
                }
                // A single snapshot, so all four checks look at the same text.
                var text = received.ToString();
                // The text must hold an audit message element, the enable record, the acting
                // administrator and an OK status.
                Assert.Contains("<AuditMessage", text);
                Assert.Contains("Audit ENABLED", text);
                Assert.Contains("user=\"adminserver\"", text);
                Assert.Contains("<status>OK</status>", text);
                // The unanswered record holds the sender only until its receive times out.
                _client.ServiceConfigurator.SetServiceConfig(original);
            }
            finally
            {
                // Runs even when the wait or the checks fail, so auditing is turned off for later
                // tests.
                _client.ServiceConfigurator.SetServiceConfig(original);
                // Stopping the listener ends the accept or read in the server task.
                listener.Stop();
            }
        }
    }
}
