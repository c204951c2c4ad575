using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Text;
using System.Threading;
using Cognex.NetworkServer.LDAP.Client;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    /// <summary>
    /// Logged-in users and the audit records of the requests being served. A user's context is
    /// made when the directory accepts the user's password (a bind as the user) and kept, by
    /// login, until a change marks it dirty; the role provider and the proxies read it by login.
    /// </summary>
    public static class SessionManager
    {
        private const string SessionIdHeader = "SESSIONID";

        private static readonly object LockObject = new object();
        private static readonly Dictionary<string, KeyValuePair<string, UserContext>> Contexts = new Dictionary<string, KeyValuePair<string, UserContext>>(StringComparer.OrdinalIgnoreCase);
        private static readonly Dictionary<string, SessionRecord> Sessions = new Dictionary<string, SessionRecord>();
        private static IUsers _users;
        private static IUserLevels _userLevels;
        private static string _device;

        /// <summary>
        /// device: the entity (cognexPermissionEntityRef) whose permissions give the users their
        /// privileges here.
        /// </summary>
        public static void Initialize(IUsers users, IUserLevels userLevels, string device)
        {
            lock (LockObject)
            {
                _users = users;
                _userLevels = userLevels;
                _device = device;
                Contexts.Clear();
            }
        }

        /// <summary>
        /// The number of logged-in users.
        /// </summary>
        public static int Count
        {
            get
            {
                lock (LockObject)
                {
                    return Contexts.Count;
                }
            }
        }

        /// <summary>
        /// The record of the request being served (ServerMessageInspector made it), with the user
        /// that logged in for it; null outside a request.
        /// </summary>
        public static SessionRecord CurrentSession
        {
            get
            {
                object property;
                if (OperationContext.Current == null ||
                    !OperationContext.Current.IncomingMessageProperties.TryGetValue(HttpRequestMessageProperty.Name, out property))
                {
                    return null;
                }

                var record = GetSession(((HttpRequestMessageProperty)property).Headers[SessionIdHeader] ?? "");
                // Under Mono ServiceSecurityContext.Current is null: the login is the thread's principal.
                var identity = Thread.CurrentPrincipal?.Identity;
                if (record == null || identity == null || !identity.IsAuthenticated || string.IsNullOrEmpty(identity.Name))
                {
                    return record;
                }

                return new SessionRecord(record.Time, identity.Name, record.Operation, record.Location, record.UseCDSException);
            }
        }

        /// <summary>
        /// Every user's context is read anew at the next login (user levels or the directory changed).
        /// </summary>
        public static void Dirty()
        {
            lock (LockObject)
            {
                Contexts.Clear();
            }
        }

        public static void SetDirty(string login)
        {
            lock (LockObject)
            {
                Contexts.Remove(login ?? "");
            }
        }

        /// <summary>
        /// The context of a logged-in user, or null.
        /// </summary>
        public static UserContext GetUserContext(string login)
        {
            lock (LockObject)
            {
                KeyValuePair<string, UserContext> entry;
                return Contexts.TryGetValue(login ?? "", out entry) ? entry.Value : null;
            }
        }

        /// <summary>
        /// Logs the user in: null when the password is empty or the directory refuses it.
        /// </summary>
        public static UserContext GetUserContext(UserCredentials credentials)
        {
            if (credentials == null || string.IsNullOrEmpty(credentials.Login) || string.IsNullOrEmpty(credentials.Password))
            {
                return null;
            }

            var hash = Convert.ToBase64String(new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes(credentials.Login + "\0" + credentials.Password)));
            lock (LockObject)
            {
                KeyValuePair<string, UserContext> entry;
                if (Contexts.TryGetValue(credentials.Login, out entry) && entry.Key == hash)
                {
                    return entry.Value;
                }
            }

            UserContext context;
            try
            {
                LDAPConnectionFactory.GetConnection(UserManager.GetUserDN(credentials.Login, LDAPConnectionFactory.Config.Suffix), credentials.Password, false).Dispose();
                context = new UserContext(_users, _userLevels, _device, credentials);
            }
            catch (Exception)
            {
                return null;
            }

            lock (LockObject)
            {
                Contexts[credentials.Login] = new KeyValuePair<string, UserContext>(hash, context);
            }

            return context;
        }

        public static string CreateNewSession()
        {
            return Guid.NewGuid().ToString("N");
        }

        public static void SetSessionAudit(string id, SessionRecord record)
        {
            lock (LockObject)
            {
                Sessions[id] = record;
            }
        }

        public static SessionRecord GetSession(string id)
        {
            lock (LockObject)
            {
                SessionRecord record;
                return Sessions.TryGetValue(id, out record) ? record : null;
            }
        }

        public static void RemoveSession(string id)
        {
            lock (LockObject)
            {
                Sessions.Remove(id);
            }
        }
    }
}
