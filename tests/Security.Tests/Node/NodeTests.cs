/*
 * Starts a standalone node on a free loopback port, working from a temporary folder made current.
 * The node serves two mounted folders and a web service endpoint. One test fetches mounted files
 * and the endpoint, and sends raw requests to check that a parent path and an unknown file type
 * are refused. The other test writes a settings file and rereads it. Dispose stops the node, then
 * restores the previous current folder and deletes the temporary one.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using Cognex.CogNode;
using Cognex.CogNode.Configuration;
using Cognex.CogNode.Services;
using Xunit;

namespace Security.Tests.Node
{
    [ServiceContract]
    public interface IGreeter
    {
        /// <summary>
        /// WebGet maps GET hello/{name} onto Hello. The test reaches it at Node/Greeter/hello/bob.
        /// </summary>
        [OperationContract, WebGet(UriTemplate = "hello/{name}")]
        string Hello(string name);
    }

    public class Greeter : IGreeter
    {
        public string Hello(string name)
        {
            return "hi " + name;
        }
    }

    /// <summary>
    /// A standalone node on 127.0.0.1 with a file service and a custom web service. The node's
    /// paths are relative to the current folder, so this runs in the serial collection.
    /// </summary>
    [Collection("Serial")]
    public class NodeTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "node-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldDir = Environment.CurrentDirectory;
        /// <summary>
        /// The port is found once per test instance, before the node is built.
        /// </summary>
        private readonly int _port = FreePort();
        private readonly CogNode _node;

        public NodeTests()
        {
            System.IO.Directory.CreateDirectory(Path.Combine(_dir, "www"));
            File.WriteAllText(Path.Combine(_dir, "www", "a.html"), "<p>served</p>");
            // .zzz has no known content type and is what the test expects to answer 415.
            File.WriteAllText(Path.Combine(_dir, "www", "a.zzz"), "no type");
            System.IO.Directory.CreateDirectory(Path.Combine(_dir, "docs", "en"));
            File.WriteAllText(Path.Combine(_dir, "docs", "en", "b.html"), "<p>nested</p>");
            // secret.html lies outside both mounts, so it can only be reached through "..".
            File.WriteAllText(Path.Combine(_dir, "secret.html"), "secret");
            // The mounts and the settings file use relative paths, so the current folder must
            // change before the node is built.
            Environment.CurrentDirectory = _dir;

            // The port is cast to ushort for the constructor.
            _node = new CogNode("Node", new Version(1, 0, 0), "test node", (ushort)_port, "127.0.0.1", false, true);
            var files = new FileService();
            files.Mount("www");
            // A nested folder is mounted too, and the test expects it to be served under /docs/en.
            files.Mount(Path.Combine("docs", "en"));
            _node += files;
            // "Greeter" becomes the path segment after the node name, as in
            // /Node/Greeter/hello/bob.
            _node += new CustomWebService<IGreeter>(new Greeter(), typeof(IGreeter), new WebHttpBinding(), "Greeter");
            _node.Start();
        }

        public void Dispose()
        {
            // The node is stopped before its folder is deleted and the current folder restored.
            _node.Stop();
            Environment.CurrentDirectory = _oldDir;
            System.IO.Directory.Delete(_dir, true);
        }

        [Fact]
        public void ServesMountedFileAndCustomEndpoint_RefusesParentPath()
        {
            using (var web = new WebClient())
            {
                Assert.Equal("<p>served</p>", web.DownloadString($"http://127.0.0.1:{_port}/www/a.html"));
                Assert.Equal("<p>nested</p>", web.DownloadString($"http://127.0.0.1:{_port}/docs/en/b.html"));
                Assert.Contains("hi bob", web.DownloadString($"http://127.0.0.1:{_port}/Node/Greeter/hello/bob"));
            }

            // WebClient folds "..", so the request line goes out raw.
            var reply = RawGet("/www/../secret.html");
            // Only the body after the blank line that ends the headers is checked, so a header
            // that happened to contain the word would not count.
            Assert.DoesNotContain("secret", reply.Substring(reply.IndexOf("\r\n\r\n", StringComparison.Ordinal)));
            Assert.StartsWith("HTTP/1.1 404", reply);
            // A mounted file whose type is unknown gets 415 rather than its content.
            Assert.StartsWith("HTTP/1.1 415", RawGet("/www/a.zzz"));
        }

        [Fact]
        public void ReadsSettingsFile()
        {
            // Holds the closing tags and a discovery timeout shared by both files written below.
            const string rest = "</fileservice><discovery><timeout>2000</timeout></discovery></cognex.services>";
            try
            {
                // Both element forms are tried: one with an open and close tag and one
                // self-closing.
                File.WriteAllText("cognex.services.xml", "<cognex.services><fileservice><usercontenttypes>" +
                    "<contenttype extension=\"mov\" type=\"video/quicktime\"></contenttype>" +
                    "<contenttype extension=\"ogg\" type=\"audio/ogg\" /></usercontenttypes>" + rest);
                ConfigurationManager.Read();
                Assert.Equal("audio/ogg", ConfigurationManager.FileHost.UserContentTypes["ogg"]);
                Assert.Equal(2000, ConfigurationManager.Discovery.Timeout);

                // An empty usercontenttypes element must still parse, and the discovery timeout is
                // still read after it.
                File.WriteAllText("cognex.services.xml", "<cognex.services><fileservice><usercontenttypes />" + rest);
                ConfigurationManager.Read();
                Assert.Equal(2000, ConfigurationManager.Discovery.Timeout);
            }
            finally
            {
                // Deleting the file and rereading returns ConfigurationManager's static settings
                // to those without a file, for tests that follow.
                File.Delete("cognex.services.xml");
                ConfigurationManager.Read();
            }
        }

        private string RawGet(string path)
        {
            using (var client = new TcpClient("127.0.0.1", _port))
            using (var stream = client.GetStream())
            {
                // Connection: close makes the server end the stream, so ReadToEnd returns.
                var request = Encoding.ASCII.GetBytes($"GET {path} HTTP/1.1\r\nHost: 127.0.0.1\r\nConnection: close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        private static int FreePort()
        {
            // Port 0 lets the OS assign a free port, which is then released for the node to bind.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    [CollectionDefinition("Serial", DisableParallelization = true)]
    public class SerialCollection
    {
    }
}
