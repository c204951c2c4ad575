namespace Cognex.NetworkServer.ControlService.Common
{
    using Cognex.NetworkServer.Configuration.Common;
    using Newtonsoft.Json;
    using System.IO;

    /// <summary>
    /// Settings used by both the manager and the monitor applications.
    /// </summary>
    /// <remarks>
    /// Used for two-way serialization. Since this object will be serialized, only primitive types from C# Core Types (documented in C# Language Spec) are allowed as properties.
    /// </remarks>
    public class UserSettings
    {
        /// <summary>
        /// Gets the path where the settings file will be stored.
        /// </summary>
        public static string FilePath
        {
            // Shared with the configuration root, so the settings file lives in the common
            // application data folder and is the same for every user.
            get { return CommonConfig.RootFolder; }
        }

        /// <summary>
        /// Gets the name of the settings file.
        /// </summary>
        public static string FileName
        {
            get { return "UserSettings.json"; }
        }

        /// <summary>
        /// Gets the path and name of the settings file.
        /// </summary>
        public static string File
        {
            get
            {
                return Path.Combine(FilePath, FileName);
            }
        }

        /// <summary>
        /// Gets a value indicating if the settings file already exists.
        /// </summary>
        public static bool FileExists
        {
            get { return System.IO.File.Exists(File); }
        }

        /// <summary>
        /// Utility method to read the contents of the settings file.
        /// </summary>
        /// <returns>The deserialized settings data.</returns>
        public static UserSettings Read()
        {
            // Throws if the file is absent, so check FileExists first; properties missing from the
            // file keep their initializer defaults.
            return JsonConvert.DeserializeObject<UserSettings>(System.IO.File.ReadAllText(File));
        }

        /// <summary>
        /// Writes the provided settings to the settings file.
        /// </summary>
        /// <param name="settings">The settings that will be serialized and written to a file.</param>
        public void Write(UserSettings settings)
        {
            // Serialize the settings to store it in file.
            string jsonString = JsonConvert.SerializeObject(settings);

            // Replaces any existing file; the folder must already exist, since WriteAllText does
            // not create it.
            System.IO.File.WriteAllText(File, jsonString);
        }

        /// <summary>
        /// Gets or sets a value that indicates if certificate mismatch notifications should be shown in the Cognex Network Server monitor.
        /// </summary>
        public bool EnableCertificateMismatchNotifications { get; set; } = true;
    }
}
