#if !SILVERLIGHT
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Runtime.Serialization.Json;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// REST client of the control service at address (e.g. https://host:52443/ControlService):
    /// each contract is a proxy of the endpoint address/name that sends the contract's URI
    /// templates with JSON bodies, and Session.UserName/Password as Basic credentials. A server
    /// error whose status text is a CDSException's ("code;params") comes back as that
    /// CDSException; any other failure as the WebException.
    /// </summary>
    public partial class CDSClient : IControlServiceClient
    {
        public CDSClient(string address)
        {
            Session = Create<ISession>(address, "Session");
            ServiceConfigurator = Create<IServiceConfigurator>(address, "ServiceConfigurator");
            Users = Create<IUsers>(address, "Users");
            LocalUsers = Create<ILocalUsers>(address, "LocalUsers");
            Privileges = Create<IPrivileges>(address, "Privileges");
            UserLevels = Create<IUserLevels>(address, "UserLevels");
            Products = Create<IProducts>(address, "Products");
            DeviceGroups = Create<IDeviceGroups>(address, "DeviceGroups");
            // The secure node's devices take batches too: cast to IDevicesSecure.
            Devices = Create<IDevicesSecure>(address, "Devices");
            UserImporter = Create<IUserImporter>(address, "UserImport");
            Security = Create<ISecurity>(address, "Security");
            Licensed = Create<ILicensed>(address, "Licensed");
        }

        public ISession Session { get; private set; }
        public IServiceConfigurator ServiceConfigurator { get; private set; }
        public IUsers Users { get; private set; }
        public ILocalUsers LocalUsers { get; private set; }
        public IPrivileges Privileges { get; private set; }
        public IUserLevels UserLevels { get; private set; }
        public IProducts Products { get; private set; }
        public IDeviceGroups DeviceGroups { get; private set; }
        public IDevices Devices { get; private set; }
        public IUserImporter UserImporter { get; private set; }
        public ISecurity Security { get; private set; }

        /// <summary>
        /// Its contract has only the asynchronous form, which this client does not send.
        /// </summary>
        public ILicensed Licensed { get; private set; }

        private static T Create<T>(string address, string endpoint)
        {
            // The templates are relative to the endpoint's address with its trailing slash.
            return (T)new RestProxy(typeof(T), address.TrimEnd('/') + "/" + endpoint + "/").GetTransparentProxy();
        }

        private class RestProxy : RealProxy
        {
            private readonly string _address;

            public RestProxy(Type contract, string address)
                : base(contract)
            {
                _address = address;
            }

            public override IMessage Invoke(IMessage message)
            {
                var call = (IMethodCallMessage)message;
                try
                {
                    return new ReturnMessage(Send((MethodInfo)call.MethodBase, call.Args), null, 0, call.LogicalCallContext, call);
                }
                catch (Exception e)
                {
                    return new ReturnMessage(e, call);
                }
            }

            private object Send(MethodInfo method, object[] args)
            {
                var contract = (OperationContractAttribute)Attribute.GetCustomAttribute(method, typeof(OperationContractAttribute));
                var get = (WebGetAttribute)Attribute.GetCustomAttribute(method, typeof(WebGetAttribute));
                var invoke = (WebInvokeAttribute)Attribute.GetCustomAttribute(method, typeof(WebInvokeAttribute));
                if (contract == null || contract.AsyncPattern || (get == null && invoke == null))
                {
                    throw new NotSupportedException(method.Name + " has no synchronous REST form.");
                }

                string json;
                var request = CreateRequest(_address, method, args, out json);
                if (request.Method != "GET")
                {
                    var bytes = Encoding.UTF8.GetBytes(json ?? "");
                    request.ContentType = "application/json";
                    request.ContentLength = bytes.Length;
                    using (var stream = request.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }

                try
                {
                    using (var response = (HttpWebResponse)request.GetResponse())
                    using (var stream = response.GetResponseStream())
                    {
                        var content = new MemoryStream();
                        stream.CopyTo(content);
                        var cdsException = CarriedException(response);
                        if (cdsException != null)
                        {
                            throw cdsException;
                        }

                        if (method.ReturnType == typeof(void) || content.Length == 0)
                        {
                            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
                        }

                        content.Position = 0;
                        return new DataContractJsonSerializer(method.ReturnType).ReadObject(content);
                    }
                }
                catch (WebException e)
                {
                    var cdsException = CarriedException(e.Response as HttpWebResponse);
                    if (cdsException != null)
                    {
                        throw cdsException;
                    }

                    throw;
                }
            }
        }
    }
}
#endif
#if SILVERLIGHT
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;
using Cognex.NetworkServer.ServiceBase.Internal.Models;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Silverlight edition of the REST client above: the same requests, sent with the Begin_/End_
    /// forms of the contracts over the client HTTP stack. One Endpoint object serves each contract
    /// property; a Begin_ call reads its URI template, method and body style from the contract,
    /// and its End_ reads the JSON reply, or throws the CDSException that the server's status text
    /// carries, or the WebException of any other failure.
    /// </summary>
    public partial class CDSClient : IControlServiceClient
    {
        public CDSClient(string address)
        {
            Session = new Endpoint(address, "Session", typeof(ISession));
            ServiceConfigurator = new Endpoint(address, "ServiceConfigurator", typeof(IServiceConfigurator));
            Users = new Endpoint(address, "Users", typeof(IUsers));
            LocalUsers = new Endpoint(address, "LocalUsers", typeof(ILocalUsers));
            Privileges = new Endpoint(address, "Privileges", typeof(IPrivileges));
            UserLevels = new Endpoint(address, "UserLevels", typeof(IUserLevels));
            Products = new Endpoint(address, "Products", typeof(IProducts));
            DeviceGroups = new Endpoint(address, "DeviceGroups", typeof(IDeviceGroups));
            // The server's IDevicesSecure serves IDevices' DELETE and batch POST forms there.
            Devices = new Endpoint(address, "Devices", typeof(IDevices));
            UserImporter = new Endpoint(address, "UserImport", typeof(IUserImporter));
            Security = new Endpoint(address, "Security", typeof(ISecurity));
            Licensed = new Endpoint(address, "Licensed", typeof(ILicensed));
        }

        public ISession Session { get; private set; }
        public IServiceConfigurator ServiceConfigurator { get; private set; }
        public IUsers Users { get; private set; }
        public ILocalUsers LocalUsers { get; private set; }
        public IPrivileges Privileges { get; private set; }
        public IUserLevels UserLevels { get; private set; }
        public IProducts Products { get; private set; }
        public IDeviceGroups DeviceGroups { get; private set; }
        public IDevices Devices { get; private set; }
        public IUserImporter UserImporter { get; private set; }
        public ISecurity Security { get; private set; }
        public ILicensed Licensed { get; private set; }

        /// <summary>
        /// One endpoint address (address/name/) used through one contract, _contract. It implements
        /// every contract so that members the contracts share (GetLastChange, SetPassword and some
        /// End_ members) are written once, under the first contract that has them; each member looks
        /// its operation up by name in _contract only.
        /// </summary>
        private class Endpoint : ISession, IServiceConfigurator, IUsers, ILocalUsers, IPrivileges, IUserLevels,
            IProducts, IDeviceGroups, IDevices, IUserImporter, ISecurity, ILicensed
        {
            private readonly string _address;
            private readonly Type _contract;

            public Endpoint(string address, string endpoint, Type contract)
            {
                // The templates are relative to the endpoint's address with its trailing slash.
                _address = address.TrimEnd('/') + "/" + endpoint + "/";
                _contract = contract;
            }

            /// <summary>
            /// Starts the operation of _contract named operation; args are its parameters before
            /// callback and state. Parameters named in the template go into the URL, the others
            /// into the JSON body.
            /// </summary>
            private IAsyncResult Begin(string operation, AsyncCallback callback, object state, params object[] args)
            {
                string json;
                var request = CreateRequest(_address, _contract.GetMethod(operation), args, out json);
                var call = new Call(request, callback, state);
                if (request.Method == "GET")
                {
                    request.BeginGetResponse(call.Received, null);
                    return call;
                }

                // As the desktop edition: any other call has a body, empty without body parameters,
                // since the server refuses a POST without a length (411).
                request.ContentType = "application/json";
                request.BeginGetRequestStream(call.Sending, Encoding.UTF8.GetBytes(json ?? ""));
                return call;
            }

            private static T End<T>(IAsyncResult asyncResult) => ((Call)asyncResult).Read<T>(true);

            private static void End(IAsyncResult asyncResult) => ((Call)asyncResult).Read<object>(false);

            // ISession
            public IAsyncResult Begin_GetSession(string username, AsyncCallback callback, object state) => Begin(nameof(Begin_GetSession), callback, state, username);
            public AuthorizedUser End_GetSession(IAsyncResult asyncResult) => End<AuthorizedUser>(asyncResult);

            // IServiceConfigurator
            public IAsyncResult Begin_GetLDAPConfig(AsyncCallback callback, object state) => Begin(nameof(Begin_GetLDAPConfig), callback, state);
            public LDAPConnectionConfig End_GetLDAPConfig(IAsyncResult asyncResult) => End<LDAPConnectionConfig>(asyncResult);
            public IAsyncResult Begin_SetLDAPConfig(LDAPConnectionConfig config, AsyncCallback callback, object state) => Begin(nameof(Begin_SetLDAPConfig), callback, state, config);
            public void End_SetLDAPConfig(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetServiceConfig(AsyncCallback callback, object state) => Begin(nameof(Begin_GetServiceConfig), callback, state);
            public ControlServiceConfig End_GetServiceConfig(IAsyncResult asyncResult) => End<ControlServiceConfig>(asyncResult);
            public IAsyncResult Begin_SetServiceConfig(ControlServiceConfig config, AsyncCallback callback, object state) => Begin(nameof(Begin_SetServiceConfig), callback, state, config);
            public void End_SetServiceConfig(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_Backup(AsyncCallback callback, object state) => Begin(nameof(Begin_Backup), callback, state);
            public void End_Backup(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_Restore(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_Restore), callback, state, name);
            public void End_Restore(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetBackups(AsyncCallback callback, object state) => Begin(nameof(Begin_GetBackups), callback, state);
            public List<String> End_GetBackups(IAsyncResult asyncResult) => End<List<String>>(asyncResult);
            public IAsyncResult Begin_DeleteBackups(List<String> names, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteBackups), callback, state, names);
            public void End_DeleteBackups(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetServerInfo(AsyncCallback callback, object state) => Begin(nameof(Begin_GetServerInfo), callback, state);
            public ServerInformation End_GetServerInfo(IAsyncResult asyncResult) => End<ServerInformation>(asyncResult);

            // IUsers
            public IAsyncResult Begin_GetLastChange(AsyncCallback callback, object state) => Begin(nameof(Begin_GetLastChange), callback, state);
            public long End_GetLastChange(IAsyncResult asyncResult) => End<long>(asyncResult);
            public IAsyncResult Begin_AddUpdateUsers(List<User> users, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateUsers), callback, state, users);
            public void End_AddUpdateUsers(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteUser(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteUser), callback, state, id);
            public void End_DeleteUser(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteUserSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteUserSL), callback, state, id);
            public void End_DeleteUserSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetUserByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUserByID), callback, state, id);
            public User End_GetUserByID(IAsyncResult asyncResult) => End<User>(asyncResult);
            public IAsyncResult Begin_GetUserByLogin(string login, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUserByLogin), callback, state, login);
            public User End_GetUserByLogin(IAsyncResult asyncResult) => End<User>(asyncResult);
            public IAsyncResult Begin_GetUsers(AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsers), callback, state);
            public List<User> End_GetUsers(IAsyncResult asyncResult) => End<List<User>>(asyncResult);
            public IAsyncResult Begin_GetUsersPage(int page, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsersPage), callback, state, page);
            public List<User> End_GetUsersPage(IAsyncResult asyncResult) => End<List<User>>(asyncResult);
            public IAsyncResult Begin_GetUsersPageCount(AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsersPageCount), callback, state);
            public int End_GetUsersPageCount(IAsyncResult asyncResult) => End<int>(asyncResult);
            public IAsyncResult Begin_SetPassword(UserCredentials userCredentials, AsyncCallback callback, object state) => Begin(nameof(Begin_SetPassword), callback, state, userCredentials);
            public void End_SetPassword(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_SetUserPassword(UserCredentials userCredentials, string newPassword, AsyncCallback callback, object state) => Begin(nameof(Begin_SetUserPassword), callback, state, userCredentials, newPassword);
            public void End_SetUserPassword(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetPasswordState(string login, AsyncCallback callback, object state) => Begin(nameof(Begin_GetPasswordState), callback, state, login);
            public UserPasswordState End_GetPasswordState(IAsyncResult asyncResult) => End<UserPasswordState>(asyncResult);

            // ILocalUsers
            public IAsyncResult Begin_AddUpdateLocalUsers(List<LocalUser> localUsers, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateLocalUsers), callback, state, localUsers);
            public void End_AddUpdateLocalUsers(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteLocalUser(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteLocalUser), callback, state, id);
            public void End_DeleteLocalUser(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteLocalUserSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteLocalUserSL), callback, state, id);
            public void End_DeleteLocalUserSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetLocalUserByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetLocalUserByID), callback, state, id);
            public LocalUser End_GetLocalUserByID(IAsyncResult asyncResult) => End<LocalUser>(asyncResult);
            public IAsyncResult Begin_GetLocalUserByLogin(string login, AsyncCallback callback, object state) => Begin(nameof(Begin_GetLocalUserByLogin), callback, state, login);
            public LocalUser End_GetLocalUserByLogin(IAsyncResult asyncResult) => End<LocalUser>(asyncResult);
            public IAsyncResult Begin_GetLocalUsers(AsyncCallback callback, object state) => Begin(nameof(Begin_GetLocalUsers), callback, state);
            public List<LocalUser> End_GetLocalUsers(IAsyncResult asyncResult) => End<List<LocalUser>>(asyncResult);

            // IPrivileges
            public IAsyncResult Begin_AddUpdatePrivileges(List<CognexPrivilege> privileges, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdatePrivileges), callback, state, privileges);
            public void End_AddUpdatePrivileges(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeletePrivileges(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeletePrivileges), callback, state, id);
            public void End_DeletePrivileges(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeletePrivilegesSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeletePrivilegesSL), callback, state, id);
            public void End_DeletePrivilegesSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetPrivilegesPage(int page, AsyncCallback callback, object state) => Begin(nameof(Begin_GetPrivilegesPage), callback, state, page);
            public List<CognexPrivilege> End_GetPrivilegesPage(IAsyncResult asyncResult) => End<List<CognexPrivilege>>(asyncResult);
            public IAsyncResult Begin_GetPrivilegesPageCount(AsyncCallback callback, object state) => Begin(nameof(Begin_GetPrivilegesPageCount), callback, state);
            public int End_GetPrivilegesPageCount(IAsyncResult asyncResult) => End<int>(asyncResult);
            public IAsyncResult Begin_GetRootPrivilege(AsyncCallback callback, object state) => Begin(nameof(Begin_GetRootPrivilege), callback, state);
            public CognexPrivilege End_GetRootPrivilege(IAsyncResult asyncResult) => End<CognexPrivilege>(asyncResult);
            public IAsyncResult Begin_GetPrivilegeByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetPrivilegeByID), callback, state, id);
            public CognexPrivilege End_GetPrivilegeByID(IAsyncResult asyncResult) => End<CognexPrivilege>(asyncResult);
            public IAsyncResult Begin_GetPrivilegeByName(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_GetPrivilegeByName), callback, state, name);
            public CognexPrivilege End_GetPrivilegeByName(IAsyncResult asyncResult) => End<CognexPrivilege>(asyncResult);
            public IAsyncResult Begin_GetPrivileges(AsyncCallback callback, object state) => Begin(nameof(Begin_GetPrivileges), callback, state);
            public List<CognexPrivilege> End_GetPrivileges(IAsyncResult asyncResult) => End<List<CognexPrivilege>>(asyncResult);

            // IUserLevels
            public IAsyncResult Begin_AddUpdateUserLevels(List<UserLevel> userLevels, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateUserLevels), callback, state, userLevels);
            public void End_AddUpdateUserLevels(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteUserLevel(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteUserLevel), callback, state, id);
            public void End_DeleteUserLevel(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteUserLevelSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteUserLevelSL), callback, state, id);
            public void End_DeleteUserLevelSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetUserLevelByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUserLevelByID), callback, state, id);
            public UserLevel End_GetUserLevelByID(IAsyncResult asyncResult) => End<UserLevel>(asyncResult);
            public IAsyncResult Begin_GetUserLevelByName(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUserLevelByName), callback, state, name);
            public UserLevel End_GetUserLevelByName(IAsyncResult asyncResult) => End<UserLevel>(asyncResult);
            public IAsyncResult Begin_GetUserLevels(AsyncCallback callback, object state) => Begin(nameof(Begin_GetUserLevels), callback, state);
            public List<UserLevel> End_GetUserLevels(IAsyncResult asyncResult) => End<List<UserLevel>>(asyncResult);

            // IProducts
            public IAsyncResult Begin_AddUpdateProducts(List<CognexProduct> products, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateProducts), callback, state, products);
            public void End_AddUpdateProducts(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteProduct(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteProduct), callback, state, id);
            public void End_DeleteProduct(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteProductSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteProductSL), callback, state, id);
            public void End_DeleteProductSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetProductByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetProductByID), callback, state, id);
            public CognexProduct End_GetProductByID(IAsyncResult asyncResult) => End<CognexProduct>(asyncResult);
            public IAsyncResult Begin_GetProductByName(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_GetProductByName), callback, state, name);
            public CognexProduct End_GetProductByName(IAsyncResult asyncResult) => End<CognexProduct>(asyncResult);
            public IAsyncResult Begin_GetProducts(AsyncCallback callback, object state) => Begin(nameof(Begin_GetProducts), callback, state);
            public List<CognexProduct> End_GetProducts(IAsyncResult asyncResult) => End<List<CognexProduct>>(asyncResult);

            // IDeviceGroups
            public IAsyncResult Begin_AddUpdateDeviceGroups(List<CognexDeviceGroup> deviceGroups, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateDeviceGroups), callback, state, deviceGroups);
            public void End_AddUpdateDeviceGroups(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteDeviceGroup(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteDeviceGroup), callback, state, id);
            public void End_DeleteDeviceGroup(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteDeviceGroupSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteDeviceGroupSL), callback, state, id);
            public void End_DeleteDeviceGroupSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetRootDeviceGroup(AsyncCallback callback, object state) => Begin(nameof(Begin_GetRootDeviceGroup), callback, state);
            public CognexDeviceGroup End_GetRootDeviceGroup(IAsyncResult asyncResult) => End<CognexDeviceGroup>(asyncResult);
            public IAsyncResult Begin_GetDeviceGroupByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetDeviceGroupByID), callback, state, id);
            public CognexDeviceGroup End_GetDeviceGroupByID(IAsyncResult asyncResult) => End<CognexDeviceGroup>(asyncResult);
            public IAsyncResult Begin_GetDeviceGroupByName(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_GetDeviceGroupByName), callback, state, name);
            public CognexDeviceGroup End_GetDeviceGroupByName(IAsyncResult asyncResult) => End<CognexDeviceGroup>(asyncResult);
            public IAsyncResult Begin_GetDeviceGroups(AsyncCallback callback, object state) => Begin(nameof(Begin_GetDeviceGroups), callback, state);
            public List<CognexDeviceGroup> End_GetDeviceGroups(IAsyncResult asyncResult) => End<List<CognexDeviceGroup>>(asyncResult);

            // IDevices
            public IAsyncResult Begin_AddUpdateDevices(List<CognexDevice> devices, AsyncCallback callback, object state) => Begin(nameof(Begin_AddUpdateDevices), callback, state, devices);
            public void End_AddUpdateDevices(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteDevice(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteDevice), callback, state, id);
            public void End_DeleteDevice(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_DeleteDeviceSL(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_DeleteDeviceSL), callback, state, id);
            public void End_DeleteDeviceSL(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_GetDeviceByID(string id, AsyncCallback callback, object state) => Begin(nameof(Begin_GetDeviceByID), callback, state, id);
            public CognexDevice End_GetDeviceByID(IAsyncResult asyncResult) => End<CognexDevice>(asyncResult);
            public IAsyncResult Begin_GetDeviceByName(string name, AsyncCallback callback, object state) => Begin(nameof(Begin_GetDeviceByName), callback, state, name);
            public CognexDevice End_GetDeviceByName(IAsyncResult asyncResult) => End<CognexDevice>(asyncResult);
            public IAsyncResult Begin_GetDevices(AsyncCallback callback, object state) => Begin(nameof(Begin_GetDevices), callback, state);
            public List<CognexDevice> End_GetDevices(IAsyncResult asyncResult) => End<List<CognexDevice>>(asyncResult);

            // IUserImporter
            public IAsyncResult Begin_GetUsers(UserImportConnectionConfig importConnectionConfig, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsers), callback, state, importConnectionConfig);
            public IAsyncResult Begin_GetUsersPage(UserImportConnectionConfig importConnectionConfig, int page, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsersPage), callback, state, importConnectionConfig, page);
            public IAsyncResult Begin_GetUsersPageCount(UserImportConnectionConfig importConnectionConfig, AsyncCallback callback, object state) => Begin(nameof(Begin_GetUsersPageCount), callback, state, importConnectionConfig);

            // ISecurity
            public IAsyncResult Begin_GetPasswordPolicy(AsyncCallback callback, object state) => Begin(nameof(Begin_GetPasswordPolicy), callback, state);
            public CognexPasswordPolicy End_GetPasswordPolicy(IAsyncResult asyncResult) => End<CognexPasswordPolicy>(asyncResult);
            public IAsyncResult Begin_SetPasswordPolicy(CognexPasswordPolicy passwordPolicy, AsyncCallback callback, object state) => Begin(nameof(Begin_SetPasswordPolicy), callback, state, passwordPolicy);
            public void End_SetPasswordPolicy(IAsyncResult asyncResult) => End(asyncResult);
            public IAsyncResult Begin_SetCA(String data, AsyncCallback callback, object state) => Begin(nameof(Begin_SetCA), callback, state, data);
            public void End_SetCA(IAsyncResult asyncResult) => End(asyncResult);

            // ILicensed
            public IAsyncResult Begin_GetIsLicensed(AsyncCallback callback, object state) => Begin(nameof(Begin_GetIsLicensed), callback, state);
            public bool End_GetIsLicensed(IAsyncResult asyncResult) => End<bool>(asyncResult);
            public IAsyncResult Begin_GetIsRALicensed(AsyncCallback callback, object state) => Begin(nameof(Begin_GetIsRALicensed), callback, state);
            public bool End_GetIsRALicensed(IAsyncResult asyncResult) => End<bool>(asyncResult);
        }

        /// <summary>
        /// One request in flight. It completes, and calls the caller's callback, once the reply or
        /// the failure is in; Read then gives the reply or throws the failure.
        /// </summary>
        private class Call : IAsyncResult
        {
            private readonly HttpWebRequest _request;
            private readonly AsyncCallback _callback;
            private readonly ManualResetEvent _done = new ManualResetEvent(false);
            private HttpWebResponse _response;
            private Exception _error;

            public Call(HttpWebRequest request, AsyncCallback callback, object state)
            {
                _request = request;
                _callback = callback;
                AsyncState = state;
            }

            public object AsyncState { get; private set; }
            public WaitHandle AsyncWaitHandle { get { return _done; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; private set; }

            public void Sending(IAsyncResult result)
            {
                try
                {
                    var bytes = (byte[])result.AsyncState;
                    using (var stream = _request.EndGetRequestStream(result))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
                catch (Exception e)
                {
                    Complete(e);
                    return;
                }

                _request.BeginGetResponse(Received, null);
            }

            public void Received(IAsyncResult result)
            {
                Exception error;
                try
                {
                    _response = (HttpWebResponse)_request.EndGetResponse(result);
                    error = CarriedException(_response);
                }
                catch (Exception e)
                {
                    error = CarriedException((e as WebException)?.Response as HttpWebResponse) ?? e;
                }

                Complete(error);
            }

            /// <summary>
            /// The reply as T (default when there is no result or no content), or the failure thrown.
            /// </summary>
            public T Read<T>(bool hasResult)
            {
                if (_error != null)
                {
                    throw _error;
                }

                using (var stream = _response.GetResponseStream())
                {
                    return hasResult && _response.ContentLength != 0 ? (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream) : default(T);
                }
            }

            private void Complete(Exception error)
            {
                _error = error;
                IsCompleted = true;
                _done.Set();
                _callback(this);
            }
        }
    }
}
#endif
