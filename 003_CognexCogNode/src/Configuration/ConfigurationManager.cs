/*
 * Holds one process-wide configuration object whose three sections are filled from the
 * configuration file in the current directory the first time any static member is used. Read
 * resets every section to its defaults and then replaces each section the file contains, so a file
 * with only a discovery element keeps the default file-host and access-policy settings. Write
 * serializes the current sections back to the same file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Cognex.CogNode.Configuration
{
    /// <summary>
    /// Configuration.cs: Defines configuration object and methods to read/write configuration files
    /// 
    /// All access policy/discovery/file hosting configurataion is done via the config file.
    /// If config file is missing, default configuration settings are used.
    /// </summary>
    [XmlRoot("cognex.services")]
    [Serializable]
    public class ConfigurationManager
    {
        internal const string ConfigFileName = "cognex.services.xml";

        /// <summary>
        /// Read runs inside the static constructor, so a read error on first access surfaces as a
        /// TypeInitializationException wrapping the CogNodeException, and the type stays unusable
        /// afterwards.
        /// </summary>
        static ConfigurationManager()
        {
            _instance = new ConfigurationManager();
            Read();
        }

        /// <summary>
        /// These are public fields because XmlSerializer maps only public members; the element
        /// names here must match the file.
        /// </summary>
        [XmlElement("discovery")]
        public DiscoveryConfiguration _discovery;
        [XmlElement("fileservice")]
        public FileHostConfiguration _filehost;
        [XmlElement("accesspolicy")]
        public CAPConfiguration _cap;

        private static readonly ConfigurationManager _instance;

        public static DiscoveryConfiguration Discovery
        {
            get { return _instance._discovery; }
        }

        public static FileHostConfiguration FileHost
        {
            get { return _instance._filehost; }
        }

        public static CAPConfiguration AccessPolicy
        {
            get { return _instance._cap; }
        }
       
        public static void Write()
        {
            TextWriter writer = null;

            try
            {
                var serializer = new XmlSerializer(typeof(ConfigurationManager));
                // StreamWriter overwrites any existing file; the finally block closes it even when
                // serialization fails, which can leave a partly written file.
                writer = new StreamWriter(ConfigFileName);
                serializer.Serialize(writer, _instance);
            }
            catch (Exception e)
            {
                throw new CogNodeException("Cannot write configuration file.", e);
            }
            finally
            {
                if (writer != null)
                    writer.Close();
            }
        }

        public static void Read()
        {
            // Defaults are set first, so a missing file, or a file lacking a section, still leaves
            // every section non-null.
            _instance._discovery = new DiscoveryConfiguration();
            _instance._filehost = new FileHostConfiguration();
            _instance._cap = new CAPConfiguration();

            if (!File.Exists(ConfigFileName)) return;

            FileStream reader = null;
            try
            {
                reader = new FileStream(ConfigFileName, FileMode.Open, FileAccess.Read);
                var xs = new XmlSerializer(typeof(ConfigurationManager));
                // Deserializing builds a separate object; its sections are copied over only when
                // present, since absent elements leave them null.
                var newvalues = (ConfigurationManager)xs.Deserialize(reader);

                if (newvalues._discovery != null)
                    _instance._discovery = newvalues._discovery;
                if (newvalues._filehost != null)
                    _instance._filehost = newvalues._filehost;
                if (newvalues._cap != null)
                    _instance._cap = newvalues._cap;
            }

            catch (Exception e)
            {
                // Every failure, including a policy path whose file does not exist, is reported as
                // one read error with the cause attached.
                throw new CogNodeException("Cannot read configuration file.", e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            
        }

    }
}
