/*
 * A file host that mounts one path when constructed and answers an empty request with index.html.
 */
using System.IO;
using System.ServiceModel.Web;

namespace Cognex.CogNode.Services
{
    internal class SilverlightFileHost : FileHost, ISilverlightHost
    {
        internal SilverlightFileHost(string path)
            : this(path, new WebOperationContextWrapper())
        {
        }

        internal SilverlightFileHost(string path, IWebOperationContextWrapper webOperationContextWrapper)
            : base(webOperationContextWrapper)
        {
            // A missing path throws from Mount, so the host cannot be built around it.
            Mount(path);
        }

        public Stream RedirectToIndex()
        {
            // index.html resolves against the current directory and must pass the same mount check
            // as any other file.
            return GetFile("index.html");
        }

        /// <summary>
        /// Mono's selector gives the empty path to the catch-all template as well.
        /// </summary>
        Stream IFileHost.GetFile(string filename)
        {
            return string.IsNullOrEmpty(filename) ? RedirectToIndex() : GetFile(filename);
        }
    }
}
