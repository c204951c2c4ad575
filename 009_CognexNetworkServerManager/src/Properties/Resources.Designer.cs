namespace Cognex.NetworkServer.Manager.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("Cognex.NetworkServer.Manager.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string ServicesPresenter_Configure_The_Cognex_Directory_services_aren_t_installed => ResourceManager.GetString("ServicesPresenter_Configure_The_Cognex_Directory_services_aren_t_installed", Culture);

        internal static string ServicesPresenter_Configure_Error => ResourceManager.GetString("ServicesPresenter_Configure_Error", Culture);

        internal static string Error => ResourceManager.GetString("Error", Culture);

        internal static string Success => ResourceManager.GetString("Success", Culture);

        internal static string InvalidPasswordForUserAdminserver_StringFormat => ResourceManager.GetString("InvalidPasswordForUserAdminserver_StringFormat", Culture);

        internal static string PasswordSet => ResourceManager.GetString("PasswordSet", Culture);

        internal static string PasswordFailedUnknownError => ResourceManager.GetString("PasswordFailedUnknownError", Culture);

        internal static string ServicesPresenter_ResetAdminUser_Failed_to_reset_the_adminserver_user => ResourceManager.GetString("ServicesPresenter_ResetAdminUser_Failed_to_reset_the_adminserver_user", Culture);

        internal static string UserAdminserverHasBeenResetToTheFactoryDefault => ResourceManager.GetString("UserAdminserverHasBeenResetToTheFactoryDefault", Culture);

        internal static string ServicesPresenter_ResetAdminUser_Exception__ => ResourceManager.GetString("ServicesPresenter_ResetAdminUser_Exception__", Culture);

        internal static string FailuretostartserviceTryagain => ResourceManager.GetString("FailuretostartserviceTryagain", Culture);
    }
}
