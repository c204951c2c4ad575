namespace Cognex.NetworkServer.Manager
{
    using System.DirectoryServices.Protocols;
    using System.Net;

    // The data control of the local directory server (slapd on port 52442), bound as its root DN.
    public class LdapDataCtrl : RootDataCtrl
    {
        private const string Host = "127.0.0.1";
        private const int Port = 52442;

        /// <summary>
        /// The clear text of rootpw in slapd.conf.template; the root DN is the suffix.
        /// </summary>
        private const string RootPassword = "cnsRootPassword";

        private const string AdminUser = "adminserver";

        static LdapDataCtrl()
        {
            RegisterDataCtrl(typeof(LdapDataCtrl), Create);
        }

        /// <summary>
        /// Empty on purpose. Calling it forces the static constructor and thus the registration.
        /// </summary>
        public static void Init()
        {
        }

        private static RootDataCtrl Create()
        {
            return new LdapDataCtrl();
        }

        /// <summary>
        /// Gives the adminserver user its factory password (the seed's) back. A failed bind or
        /// modify throws.
        /// </summary>
        public void ResetAdminUser()
        {
            using (var connection = new LdapConnection(new LdapDirectoryIdentifier(Host, Port), new NetworkCredential(LdapSuffix, RootPassword), AuthType.Basic))
            {
                connection.SessionOptions.ProtocolVersion = 3;
                connection.Bind();

                var password = new DirectoryAttributeModification { Name = "userPassword", Operation = DirectoryAttributeOperation.Replace };
                password.Add(AdminUser);
                connection.SendRequest(new ModifyRequest("cn=" + AdminUser + ",ou=UserDirectory," + LdapSuffix, password));
            }
        }
    }
}
