using System;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Names (cn values) of the server's own privileges, as AuthorizedUser.Privileges and the
    /// service roles carry them. They sit under cn=ALL: cn=NETWORKSERVER holds the other three.
    /// </summary>
    public static class PrivilegeTree
    {
        public const String CNS = "NETWORKSERVER";
        public const String CDSMANAGE = "NETWORKSERVER.MANAGE";
        public const String CDSACCOUNTMANAGEMENT = "NETWORKSERVER.ACCOUNTMANAGEMENT";
        public const String CDSSERVERSETTINGS = "NETWORKSERVER.SERVERSETTINGS";
    }
}
