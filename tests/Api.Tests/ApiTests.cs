/*
 * Exercises the management API end to end through the fixture's client, one test per area: login
 * and tokens, users, user levels, products and devices, backups, password policy, and audit
 * settings with message delivery. Every authenticated call goes through Send, which logs in again
 * for a fresh bearer token, asserts a success status and parses the body as JSON. Names made by
 * tests carry a random suffix, so reruns don't collide with users left behind. The policy and
 * control service config tests write back the values they changed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Api.Tests
{
    /// <summary>
    /// One short test per job of the management web API, as adminserver (the seed user).
    /// </summary>
    public class ApiTests : IClassFixture<ApiFixture>
    {
        readonly HttpClient _client;
        readonly ApiFixture _fixture;

        public ApiTests(ApiFixture fixture)
        {
            _client = fixture.Client;
            _fixture = fixture;
        }

        /// <summary>
        /// The response is returned unchecked, so a test can assert a refused login.
        /// </summary>
        Task<HttpResponseMessage> Login(string user, string password)
        {
            return _client.PostAsJsonAsync("api/Account/Login", new { User = user, Password = password });
        }

        /// <summary>
        /// Logs in as the seed user on every call and takes the token from the message field. A
        /// failed call asserts with method, path, status and body, e.g. "GET api/Users: 500 ...".
        /// An empty body gives null, so callers that index the result need content.
        /// </summary>
        async Task<JsonNode> Send(HttpMethod method, string path, object body = null)
        {
            var login = await Login("adminserver", "adminserver");
            var token = JsonNode.Parse(await login.Content.ReadAsStringAsync())["message"].GetValue<string>();
            var request = new HttpRequestMessage(method, path);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            if (body != null)
                request.Content = JsonContent.Create(body);
            var response = await _client.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            Assert.True(response.IsSuccessStatusCode, $"{method} {path}: {(int)response.StatusCode} {text}");
            return text.Length == 0 ? null : JsonNode.Parse(text);
        }

        /// <summary>
        /// The test reads the service's cognexUID back from the response, and the password is built
        /// from the login so each user's differs.
        /// </summary>
        static object NewUser(string login)
        {
            return new
            {
                Login = login,
                GivenName = "Api",
                Surname = "Test",
                Password = "Api-Test-" + login,
                CognexUID = "",
                Permissions = new[] { new { EntityRef = "CognexNetworkServer", UserLevelRef = "Administrator" } }
            };
        }

        [Fact]
        public async Task Login_GivesToken_WrongPasswordRefused()
        {
            var login = await Login("adminserver", "adminserver");
            Assert.Equal(HttpStatusCode.OK, login.StatusCode);
            await Send(HttpMethod.Get, "api/Account/TestToken");

            // The token's claims don't show the password (the calls above still pass it on).
            var payload = JsonNode.Parse(await login.Content.ReadAsStringAsync())["message"].GetValue<string>().Split('.')[1].Replace('-', '+').Replace('_', '/');
            // The JWT payload is the second dot-separated part, in base64url: - and _ are mapped
            // back and = padding is added to a multiple of four, e.g. length 10 becomes 12.
            payload = Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight((payload.Length + 3) / 4 * 4, '=')));
            // Looks for the Basic credential form of user:password, the form the control service
            // accepts below.
            Assert.DoesNotContain(Convert.ToBase64String(Encoding.UTF8.GetBytes("adminserver:adminserver")), payload);

            var wrong = await Login("adminserver", "not-the-password");
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            // A request with no token is refused too.
            Assert.Equal(HttpStatusCode.Unauthorized, (await _client.GetAsync("api/Users")).StatusCode);
        }

        [Fact]
        public async Task Users_ListedAddedAndDeleted()
        {
            var users = (await Send(HttpMethod.Get, "api/Users")).AsArray();
            Assert.Contains(users, u => (string)u["login"] == "adminserver");

            var login = "apiuser" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // The POST takes an array of users and answers with the full user list afterwards.
            var after = (await Send(HttpMethod.Post, "api/Users", new[] { NewUser(login) })).AsArray();
            var added = after.Single(u => (string)u["login"] == login);
            // Reads the new user back by the uid the service gave it.
            Assert.Equal(login, (string)(await Send(HttpMethod.Get, "api/Users/user?cognexUID=" + (string)added["cognexUID"]))["login"]);
            // The directory matches a login in any case.
            await Send(HttpMethod.Post, "api/Users/password", new { Login = login.ToUpperInvariant(), Password = "Api-New-" + login });

            // The control service answers the delete (a POST without a body) and then the list.
            var left = (await Send(HttpMethod.Delete, "api/Users/" + (string)added["cognexUID"])).AsArray();
            Assert.Contains(left, u => (string)u["login"] == "adminserver");
            Assert.DoesNotContain(left, u => (string)u["login"] == login);

            // An emergency account is deleted where it is kept, the local users.
            var emergency = "apiemerg" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // An emergency user has no permissions, and the list returned by its delete must no
            // longer contain it.
            var withEmergency = (await Send(HttpMethod.Post, "api/Users", new[] { new { Login = emergency, GivenName = "Api", Surname = "Test", Password = "Api-Test-" + emergency, CognexUID = "", IsEmergency = true, Permissions = new object[0] } })).AsArray();
            var emergencyUID = (string)withEmergency.Single(u => (string)u["login"] == emergency)["cognexUID"];
            Assert.DoesNotContain((await Send(HttpMethod.Delete, "api/Users/" + emergencyUID)).AsArray(), u => (string)u["login"] == emergency);
        }

        [Fact]
        public async Task UserLevels_Products_Devices_Listed()
        {
            Assert.Contains((await Send(HttpMethod.Get, "api/UserLevels")).AsArray(), l => (string)l["name"] == "Administrator");
            Assert.Contains((await Send(HttpMethod.Get, "api/Products")).AsArray(), p => (string)p["cognexUID"] == "CognexNetworkServer");

            // The API only lists and updates devices: this one is added on the control service.
            var name = "cam-" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var add = new HttpRequestMessage(HttpMethod.Post, "https://127.0.0.1:52443/ControlService/Devices/")
            {
                Content = new StringContent("[{\"Name\":\"" + name + "\",\"ParentCognexUID\":\"DeviceDirectory\"}]", Encoding.UTF8, "application/json")
            };
            // The control service takes Basic credentials, not the API's bearer token; the
            // fixture's client accepts its certificate because the site CA signed it.
            add.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes("adminserver:adminserver")));
            Assert.True((await _client.SendAsync(add)).IsSuccessStatusCode);
            Assert.Contains((await Send(HttpMethod.Get, "api/Devices")).AsArray(), d => (string)d["name"] == name);
            // The same device is fetched with its name sent as a JSON body on a GET, and then as a
            // query parameter.
            Assert.Equal(name, (string)(await Send(HttpMethod.Get, "api/Devices/Device", name))["name"]);
            Assert.Equal(name, (string)(await Send(HttpMethod.Get, "api/Devices/Device?name=" + name))["name"]);
        }

        [Fact]
        public async Task Backup_MadeAndListed()
        {
            var made = (await Send(HttpMethod.Post, "api/Backups")).AsArray();
            Assert.NotEmpty(made);
            var listed = (await Send(HttpMethod.Get, "api/Backups")).AsArray();
            // The names returned by making a backup must equal the list read straight after, in
            // the same order.
            Assert.Equal(made.Select(b => (string)b), listed.Select(b => (string)b));
        }

        [Fact]
        public async Task PasswordPolicy_ReadAndWritten()
        {
            var policy = await Send(HttpMethod.Get, "api/Services/passwordPolicy");
            var minLength = (int)policy["minLength"];
            // Raises minLength by one, e.g. 8 to 9, and expects the written policy to echo 9.
            policy["minLength"] = minLength + 1;
            var written = await Send(HttpMethod.Post, "api/Services/passwordPolicy", policy);
            Assert.Equal(minLength + 1, (int)written["minLength"]);

            // The original value is written back so later tests and runs see the policy as it was.
            policy["minLength"] = minLength;
            Assert.Equal(minLength, (int)(await Send(HttpMethod.Post, "api/Services/passwordPolicy", policy))["minLength"]);
        }

        [Fact]
        public async Task Audit_ControlServiceMessageStoredAndListed()
        {
            // The settings tested are the ones sent: the local database here, while the saved choice is the remote one.
            var settings = await Send(HttpMethod.Get, "api/AuditService");
            var trial = settings.DeepClone();
            trial["useLocal"] = true;
            trial["localConnectionString"] = "Server=127.0.0.1,5432;Database=CognexAudit;User Id=postgres;";
            // With the remote port changed, a true result has to come from the local connection
            // string in the trial settings.
            trial["database"]["port"] = "1";
            Assert.True((bool)await Send(HttpMethod.Post, "api/AuditService", trial));
            // Settings without a password (the database trusts loopback) are saved.
            settings["database"]["password"] = null;
            await Send(HttpMethod.Put, "api/AuditService", settings);
            // The saved file in the fixture's API folder must hold a null password after the PUT.
            Assert.Null((string)JsonNode.Parse(File.ReadAllText(Path.Combine(_fixture.ApiFolder, "appsettings.json")))["AuditServiceConfig"]["Database"]["Password"]);

            // Auditing on in the control service: its AuditMsgSender sends to the API's listener.
            var config = await Send(HttpMethod.Get, "api/Services/config");
            config["auditClientEnabled"] = true;
            config["auditServerHost"] = "127.0.0.1";
            // 5753 is the API's audit listener, one of the fixture's fixed ports.
            config["auditServerPort"] = 5753;
            Assert.True((bool)(await Send(HttpMethod.Post, "api/Services/config", config))["auditClientEnabled"]);
            try
            {
                var login = "audituser" + Guid.NewGuid().ToString("N").Substring(0, 6);
                await Send(HttpMethod.Post, "api/Users", new[] { NewUser(login) });

                JsonNode record = null;
                // The sender connects on its first tick, a minute after it starts.
                for (int i = 0; record == null && i < 450; i++)
                {
                    Thread.Sleep(200);
                    // A record matches when any detail line mentions the new login; its user must
                    // be the caller who added it.
                    record = (await Send(HttpMethod.Get, "api/Audit")).AsArray()
                        .FirstOrDefault(r => r["auditDetailRecords"].AsArray().Any(d => ((string)d["details"]).Contains(login)));
                }
                Assert.NotNull(record);
                Assert.Equal("adminserver", (string)record["user"]);
            }
            finally
            {
                // Runs even when the wait fails, so auditing is off again for later tests and
                // runs.
                config["auditClientEnabled"] = false;
                await Send(HttpMethod.Post, "api/Services/config", config);
            }
        }
    }
}
