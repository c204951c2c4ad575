using System;
using System.DirectoryServices.Protocols;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// A bound connection and the suffix under which the managers build their DNs. Disposing it
    /// closes the connection.
    /// </summary>
    public class LDAPConnection : IDisposable
    {
        internal LDAPConnection(LdapConnection connection, string suffix)
        {
            Connection = connection;
            Suffix = suffix;
        }

        public LdapConnection Connection { get; private set; }

        public string Suffix { get; private set; }

        public void Dispose()
        {
            Connection.Dispose();
        }
    }
}
