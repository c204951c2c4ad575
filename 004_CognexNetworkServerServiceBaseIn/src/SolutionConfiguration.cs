using System;

namespace Cognex.NetworkServer.ServiceBase.Internal
{
    /// <summary>
    /// Fixed settings shared by the server and its clients: the service nodes, their ports and the
    /// input rules.
    /// </summary>
    public static class SolutionConfiguration
    {
        /// <summary>
        /// The secure node (ServiceName on SecurePort) uses HTTPS.
        /// </summary>
        public const bool HTTPS = true;

        /// <summary>
        /// Calls to the secure node must authenticate.
        /// </summary>
        public const bool LOGIN = true;

        /// <summary>
        /// Marks an internal (beta) build.
        /// </summary>
        public const bool INTERNAL = false;

        public const String ServiceName = "ControlService";
        public const String UnSecureServiceName = "Admin";

        public const int SecurePort = 52443;
        public const int UnSecurePort = 52444;
        public const int UnSecurePortForCertInstall = 52445;

        public const int MAX_LOCAL_USER_COUNT = 5;

        /// <summary>
        /// Characters a login, user level or device group name must not hold (they are special in
        /// a directory name).
        /// </summary>
        public const String INVALID_INPUT_CHARS = ",+\"\\<>;=";

        /// <summary>
        /// Address of the control service the client talks to; the client sets it at start.
        /// </summary>
        public static String ServiceAddress { get; set; }
    }
}
