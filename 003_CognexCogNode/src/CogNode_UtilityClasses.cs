/*
 * Holds the configuration sections for file hosting, discovery and access policy files, plus two
 * runtime helpers. FileHostConfiguration keeps a fixed table of default content types and a user
 * table filled from XML, and GetType consults the user table first. The access policy setters
 * check that the file exists each time a path is assigned, including during XML deserialization.
 * NetworkHelper picks the node's address from the host's DNS entry. The trace listener prefixes
 * each console line with the name of a type taken from the call stack.
 */
using System;
using System.Collections.Generic;

// --------------------------------------
// 
//    Utility Class Definitions
// 
// --------------------------------------
namespace Cognex.CogNode
{
    /// <summary>
    /// Configuration settings for local file hosting. Ex:
    /// 
    /// &lt;filehost&gt;
    ///    &lt;usercontenttypes&gt;
    ///	  	 &lt;contenttype extension="mov" type="application/quicktime" /&gt;
    ///    &lt;/usercontenttypes&gt;
    /// &lt;/filehost&gt;
    /// 
    /// Custom content-type mappings are here. Default content-types can be overriden from this file.
    /// 
    /// </summary>
    public class FileHostConfiguration
    {
        /// <summary>
        /// data type for content-type
        /// See http://en.wikipedia.org/wiki/Internet_media_type for more content-types.
        /// </summary>
        public class ContentTypes : Dictionary<string, string>, System.Xml.Serialization.IXmlSerializable
        {
            /// <summary>
            /// No schema is supplied; the element layout is fixed by ReadXml and WriteXml alone.
            /// </summary>
            public System.Xml.Schema.XmlSchema GetSchema()
            {
                return (null);
            }

            /// <summary>
            /// Reads a run of contenttype elements and the wrapper's end tag; an empty
            /// usercontenttypes element is stepped over and leaves the dictionary unchanged.
            /// </summary>
            public void ReadXml(System.Xml.XmlReader reader)
            {
                // An empty wrapper has no end tag, so a single Read consumes it; falling through
                // would leave ReadEndElement with nothing to match.
                if (reader.IsEmptyElement) { reader.Read(); return; }

                // Moves past the wrapper's start tag to its first child.
                reader.Read();

                // IsStartElement moves past whitespace first, so indentation between entries does
                // not end the loop.
                while (reader.IsStartElement("contenttype"))
                {
                    var ext = reader.GetAttribute("extension");
                    var ct = reader.GetAttribute("type");

                    // An entry missing either attribute is dropped; a repeated extension
                    // overwrites the earlier one, so the last occurrence wins.
                    if (ext != null && ct != null)
                        this[ext] = ct;

                    // Skip consumes the whole element, children included, and MoveToContent steps
                    // over whitespace so the next check sees the following tag.
                    reader.Skip();
                    reader.MoveToContent();
                }
                // Consumes the wrapper's closing tag so the outer serializer resumes at the next
                // sibling section.
                reader.ReadEndElement();
            }

            public void WriteXml(System.Xml.XmlWriter writer)
            {
                // Only the entries are written, since the serializer opens and closes the
                // usercontenttypes element around them; entry order follows dictionary
                // enumeration.
                foreach (var ext in Keys)
                {
                    writer.WriteStartElement("contenttype");
                    writer.WriteAttributeString("extension", ext);
                    writer.WriteAttributeString("type", this[ext]);
                    writer.WriteEndElement();

                }
            }
        }

        /// <summary>
        /// Excluded from XML, so a written file holds only the user mappings, and these defaults
        /// come from code on every load.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public readonly ContentTypes DefaultContentTypes = new ContentTypes
            {
                {"html", "text/html"}, {"htm", "text/html"},
                {"xap", "application/x-silverlight-2"},
                {"js", "application/x-javascript"}
            };

        // User defined content types
        [System.Xml.Serialization.XmlElement("usercontenttypes")]
        public ContentTypes UserContentTypes = new ContentTypes();

        /// <summary>
        /// User mappings win over defaults: with a user entry mapping js to text/javascript,
        /// GetType("js") returns text/javascript rather than application/x-javascript. Keys compare
        /// ordinally and case-sensitively, so HTML finds no default. Null means the extension is
        /// unknown.
        /// </summary>
        internal string GetType(string extension)
        {
            if (UserContentTypes != null)
            {
                if (UserContentTypes.ContainsKey(extension))
                    return UserContentTypes[extension];
            }

            if (DefaultContentTypes.ContainsKey(extension))
                return DefaultContentTypes[extension];

            return null;
        }                
    }

    /// <summary>
    /// Discovery protocol related configuration settings:
    /// Ex:
    /// 
    /// &lt;discovery&gt;
    /// 	&lt;timeout&gt;1500&lt;/timeout&gt;
    /// 		&lt;pollfrequency&gt;100&lt;/pollfrequency&gt;
    /// &lt;/discovery&gt;
    /// 
    /// TimeOut: default 1500 msec. Time within which all clients should respond to Hello/Discovery
    /// PollFrequency: time between retries (100 msec)
    /// </summary>
    public class DiscoveryConfiguration
    {
        /// <summary>
        /// The fields below keep these values when the discovery element, or a child of it, is
        /// absent from the file.
        /// </summary>
        public const int DefaultTimeout = 1500;
        public const int DefaultPollFrequency = 100;

        [System.Xml.Serialization.XmlElement("timeout")]
        public int Timeout
        {
            get { return _timeout; }
            set { _timeout = value; }
        }

        [System.Xml.Serialization.XmlElement("pollfrequency")]
        public int PollFrequency
        {
            get { return _pollfreq; }
            set { _pollfreq = value; }
        }        

        private int _timeout = DefaultTimeout;
        private int _pollfreq = DefaultPollFrequency;
    }
}

namespace Cognex.CogNode.Configuration
{
    /// <summary>
    /// Configuration for Client Access Policy and Cross-Domain access policy files
    /// 
    /// <accesspolicy>
    ///		<clientaccesspolicypath>clientaccesspolicy.path</clientaccesspolicypath>
    ///		<crossdomainpath>crossdomain2.path</crossdomainpath>
    ///	</accesspolicy>
    ///
    /// </summary>
    public class CAPConfiguration
    {
        public const string DefaultClientAccessPolicyPath = "clientaccesspolicy.xml";
        public const string DefaultCrossDomainPath = "crossdomain.xml";

        [System.Xml.Serialization.XmlElement("clientaccesspolicypath")]
        public string ClientAccessPolicyPath
        {
            get { return _clientAccessPolicyPath; }
            set
            {
                _clientAccessPolicyPath = value;
                // Relative paths resolve against the process's current directory; during
                // deserialization this throw surfaces as a failure to read the whole configuration
                // file.
                if (!System.IO.File.Exists(_clientAccessPolicyPath))
                    throw new Cognex.CogNode.CogNodeException("Cannot find client access policy file");                
            }
        }

        [System.Xml.Serialization.XmlElement("crossdomainpath")]
        public string CrossDomainPath
        {
            get { return _crossDomainPath; }
            set
            {
                _crossDomainPath = value;
                if (!System.IO.File.Exists(_crossDomainPath))
                    throw new Cognex.CogNode.CogNodeException("Cannot find cross domain file");                                
            }
        }

        /// <summary>
        /// The defaults are assigned to the fields directly, bypassing the setters, so no existence
        /// check runs until a path is set.
        /// </summary>
        private string _clientAccessPolicyPath = DefaultClientAccessPolicyPath;
        private string _crossDomainPath = DefaultCrossDomainPath;
    }
}

namespace Cognex.CogNode.Utility
{
    internal static class NetworkHelper
    {
        /// <summary>
        /// Returns the first IPv4 address in the order DNS lists them for the host name; IPv6
        /// entries are ignored.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            var ipAddresses = GetAllLocalIPAddresses();
            // An empty list becomes an exception here, so callers always get a usable string.
            if (ipAddresses.Length == 0)
                throw new CogNodeException("Automatic IP address detection failed.");

            return ipAddresses[0].ToString();
        }

        private static System.Net.IPAddress[] GetAllLocalIPAddresses()
        {
            var ipList = new System.Collections.ArrayList();
            try
            {
                var nameAddress = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
                foreach (var add in nameAddress.AddressList)
                {
                    // IPv4 (Old IP type)
                    if (add.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        // The same address can appear more than once in a host entry; IPAddress
                        // value equality keeps duplicates out.
                        if (!ipList.Contains(add))
                            ipList.Add(add);
                    }
                }
            }

            catch (System.Net.Sockets.SocketException e)
            {
                // Only socket errors are wrapped; other exceptions from the lookup pass through
                // unchanged.
                throw new CogNodeException(
                    "Socket error while trying to determine local IP address.", e);
            }

            // ArrayList keeps insertion order, so index 0 in GetLocalIPAddress is the first IPv4
            // entry DNS returned.
            return (System.Net.IPAddress[])ipList.ToArray(typeof(System.Net.IPAddress));
        }
    }

    public class CognexConsoleTraceListener : System.Diagnostics.TraceListener
    {
        /// <summary>
        /// Write is a no-op, so only whole lines reach the console.
        /// </summary>
        public override void Write(string message)
        {
        }

        public override void WriteLine(string message)
        {
            try
            {
                // Names the type of the method four frames up the stack. If the stack is
                // shallower, GetFrame returns null, and the resulting exception falls through to
                // the plain output below.
                var module = new System.Diagnostics.StackTrace().GetFrame(4).GetMethod().ReflectedType.ToString();
                // Generic type names carry a backtick and arity, as in Host`1[System.String];
                // cutting at the backtick leaves Host.
                var index = module.IndexOf('`');
                if (index > 0)
                {
                    module = module.Substring(0, index);
                }
                Console.WriteLine(module + ": " + message);
            }
            catch (Exception)
            {
                // Any failure while finding the type still prints the message, just without the
                // prefix.
                Console.WriteLine(message);
            }
        }
    }
}
