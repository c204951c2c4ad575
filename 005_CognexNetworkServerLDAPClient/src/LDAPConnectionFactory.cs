using System.DirectoryServices.Protocols;
using System.Net;
using Cognex.NetworkServer.Manager;
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Opens bound connections to the directory server that Config names: Host and Port, or
    /// ldaps on Port - 1 when UseSSL is set (as slapd.conf.template has it). Every call opens and
    /// binds a connection of its own, which the caller disposes.
    /// </summary>
    public static class LDAPConnectionFactory
    {
        /// <summary>
        /// The clear text of rootpw in slapd.conf.template.
        /// </summary>
        private const string RootPassword = "cnsRootPassword";

        private const int DefaultLdapPort = 389;

        private static LDAPConnectionConfig _config;

        /// <summary>
        /// An empty Suffix becomes RootDataCtrl.LdapSuffix and an empty RootDN the suffix, as
        /// ControlServiceConfigurator.SetConfig defaults them.
        /// </summary>
        public static LDAPConnectionConfig Config
        {
            get { return _config; }
            set
            {
                _config = value;
                if (string.IsNullOrEmpty(_config.Suffix))
                {
                    _config.Suffix = RootDataCtrl.LdapSuffix;
                }
                if (string.IsNullOrEmpty(_config.RootDN))
                {
                    _config.RootDN = _config.Suffix;
                }
            }
        }

        /// <summary>
        /// Kept for the callers; connections are not pooled.
        /// </summary>
        public static bool UsePooling { get; set; }

        /// <summary>
        /// Checks the server certificate of an SSL connection.
        /// </summary>
        public static VerifyServerCertificateCallback VerifyServerCertificate { get; set; }

        /// <summary>
        /// Binds as Config.RootDN, the rootdn of slapd.conf. The flag is kept for the callers
        /// (see UsePooling).
        /// </summary>
        public static LDAPConnection GetRootConnection(bool pooled = true)
        {
            return GetConnection(Config.RootDN, RootPassword, pooled);
        }

        /// <summary>
        /// A wrong password or an unreachable server throws LdapException here.
        /// </summary>
        public static LDAPConnection GetConnection(string dn, string password, bool pooled = true)
        {
            return Open(Config.Host, Config.UseSSL ? Config.Port - 1 : Config.Port, Config.UseSSL,
                new NetworkCredential(dn, password), Config.Suffix);
        }

        /// <summary>
        /// Binds to the external directory of an import; port 0 means 389. The connection's
        /// suffix is the configured search base.
        /// </summary>
        public static LDAPConnection GetUserImportConnection(UserImportConnectionConfig config)
        {
            return Open(config.Host, config.Port == 0 ? DefaultLdapPort : config.Port, false,
                new NetworkCredential(config.User, config.Password, config.Domain), config.SearchBase);
        }

        private static LDAPConnection Open(string host, int port, bool useSSL, NetworkCredential credential, string suffix)
        {
            var connection = new LdapConnection(new LdapDirectoryIdentifier(host, port), credential, AuthType.Basic);
            connection.SessionOptions.ProtocolVersion = 3;
            connection.SessionOptions.SecureSocketLayer = useSSL;
            connection.SessionOptions.VerifyServerCertificate = VerifyServerCertificate;
            try
            {
                connection.Bind();
            }
            catch
            {
                connection.Dispose();
                throw;
            }

            return new LDAPConnection(connection, suffix);
        }
    }
}
