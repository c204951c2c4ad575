namespace Cognex.NetworkServer.Monitor.Properties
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
                    resourceMan = new global::System.Resources.ResourceManager("Cognex.NetworkServer.Monitor.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Globalization.CultureInfo Culture { get; set; }

        internal static string Failed_to_start__exception__ => ResourceManager.GetString("Failed_to_start__exception__", Culture);

        internal static string SystemTrayView_StartProcess_Error => ResourceManager.GetString("SystemTrayView_StartProcess_Error", Culture);

        internal static string SystemTrayView_StartProcess_Failed_to_start_ => ResourceManager.GetString("SystemTrayView_StartProcess_Failed_to_start_", Culture);

        internal static string Cognex_Directory_Server_Running => ResourceManager.GetString("Cognex_Directory_Server_Running", Culture);

        internal static string Cognex_Directory_Server_Not_Running => ResourceManager.GetString("Cognex_Directory_Server_Not_Running", Culture);

        internal static string ServerCertIsMissing => ResourceManager.GetString("ServerCertIsMissing", Culture);

        internal static string MissingIdMatch => ResourceManager.GetString("MissingIdMatch", Culture);

        internal static string HostName_ => ResourceManager.GetString("HostName_", Culture);

        internal static string IP_ => ResourceManager.GetString("IP_", Culture);

        internal static global::System.Drawing.Bitmap CNSconfig32png => (global::System.Drawing.Bitmap)ResourceManager.GetObject("CNSconfig32png", Culture);
    }
}
