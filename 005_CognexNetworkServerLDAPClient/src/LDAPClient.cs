namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// One manager per directory area. Set LDAPConnectionFactory.Config first: every manager
    /// call opens its connection through the factory.
    /// </summary>
    public class LDAPClient
    {
        public LDAPClient()
        {
            // Each manager is created once here, and the private setters keep it that way, so
            // every caller of this client shares the same instances.
            UserManager = new UserManager();
            LocalUserManager = new LocalUserManager();
            UserLevelsManager = new UserLevelsManager();
            PrivilegeManager = new PrivilegeManager();
            ProductManager = new ProductManager();
            DeviceGroupManager = new DeviceGroupManager();
            DeviceManager = new DeviceManager();
            SecurityManager = new SecurityManager();
            UserImportManager = new UserImportManager();
            RootManager = new RootManager();
        }

        /// <summary>
        /// Each property exposes the shared manager for its own directory area.
        /// </summary>
        public UserManager UserManager { get; private set; }

        public LocalUserManager LocalUserManager { get; private set; }

        public UserLevelsManager UserLevelsManager { get; private set; }

        public PrivilegeManager PrivilegeManager { get; private set; }

        public ProductManager ProductManager { get; private set; }

        public DeviceGroupManager DeviceGroupManager { get; private set; }

        public DeviceManager DeviceManager { get; private set; }

        public SecurityManager SecurityManager { get; private set; }

        public UserImportManager UserImportManager { get; private set; }

        public RootManager RootManager { get; private set; }
    }
}
