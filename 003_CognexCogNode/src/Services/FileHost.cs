/*
 * Serves files from disk over a web endpoint, limited to paths registered with Mount. Mount stores
 * each path as a file or directory entry, normalized so that backslashes compare equal to forward
 * slashes. GetFile answers 404 for missing or unmounted paths. It then sets the content type from
 * the file-host configuration and answers 415 for an unknown extension, opening the file only when
 * both checks pass. Status and content type go through the context wrapper, which a test can
 * supply through the internal constructor.
 */
using System;
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.ServiceModel.Web;
using Config = Cognex.CogNode.Configuration;

namespace Cognex.CogNode.Services
{
    internal class FileHost : IFileHost
    {
        internal IWebOperationContextWrapper WebOperationContext;

        internal FileHost()
            : this(new WebOperationContextWrapper())
        {
        }

        private class PathString : IEquatable<PathString>
        {
            private readonly string _path;

            private PathString(string str)
            {
                // Normalizes for comparison: an empty string becomes "." and a\b becomes a/b, so a
                // lookup with either separator matches the stored entry.
                _path = str == "" ? "." : str.Replace("\\", "/");
            }

            public static implicit operator PathString(string str)
            {
                return new PathString(str);
            }

            public static implicit operator string(PathString pathString)
            {
                return pathString._path;
            }

            public bool Equals(PathString other)
            {
                // Ordinal, case-sensitive comparison of the normalized text; List.Contains uses it
                // through IEquatable, and string arguments convert implicitly.
                return string.Equals(_path, other._path);
            }
        }

        private readonly List<PathString> _directoryList = new List<PathString>();
        private readonly List<PathString> _fileList = new List<PathString>();

        internal FileHost(IWebOperationContextWrapper webOperationContextWrapper)
        {
            WebOperationContext = webOperationContextWrapper;
        }

        /// <summary>
        /// Open and return the given filename if it's mounted onto this host. Uses content-type from FileHost configuration
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public Stream GetFile(string filename)
        {
            // File.Exists is false for a directory, so a request for a mounted folder itself gives
            // 404.
            if (!File.Exists(filename) || !IsMounted(filename))
            {
                WebOperationContext.OutgoingResponseStatusCode = HttpStatusCode.NotFound;
                return null;
            }

            WebOperationContext.OutgoingResponseStatusCode = HttpStatusCode.OK;
            // An unknown extension sets 415 before the file is opened, and nothing is returned.
            SetContentType(filename);
            if (WebOperationContext.OutgoingResponseStatusCode == HttpStatusCode.UnsupportedMediaType)
                return null;
            return new FileStream(filename, FileMode.Open, FileAccess.Read);
        }

        private bool IsMounted(string filename)
        {
            // Exact match on a mounted file; the string converts to a normalized PathString for
            // the comparison.
            if (_fileList.Contains(filename))
                return true;
            // For a request like "www/sub/a.html" the root folder is the innermost of "www/sub",
            // "www" and "." that is a mounted directory.
            var rootFolder = GetRootFolder(filename);
            if (_directoryList.Contains(rootFolder) && IsWithinFolder(rootFolder, filename))
                return true;
            return false;
        }

        private static bool IsWithinFolder(string folder, string path)
        {
            // The trailing separator keeps a sibling such as www2 from matching the folder www,
            // and the comparison ignores case. For example, with www mounted, www/../secret.txt
            // has root folder www but resolves outside it, so it is refused.
            var basePath = Path.GetFullPath(folder)
                               .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)
                           + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Walks up the path's directories to the first mounted one; a bare file name, or a path
        /// with no mounted directory, gives ".".
        /// </summary>
        private string GetRootFolder(string path)
        {
            // GetDirectoryName returns platform separators; the implicit conversion in Contains
            // normalizes them before comparison.
            var folder = Path.GetDirectoryName(path);
            if (string.IsNullOrEmpty(folder))
                return ".";
        
            // For example, with www mounted, www/sub/a.html gives www/sub, which is not mounted,
            // then www, which is returned.
            while (!_directoryList.Contains(folder))
            {
                var parent = Path.GetDirectoryName(folder);
                if (string.IsNullOrEmpty(parent))
                    return ".";                
                folder = parent;
            }
            return folder;
        }

        public void Mount(string pathstr)
        {
            // Otherwise an empty string would normalize to "." and mount the current directory.
            if (string.IsNullOrEmpty(pathstr))
            {
                throw new CogNodeException("Path cannot be null or empty", new ArgumentException());
            }

            try
            {
                PathString path = pathstr;
                if (!File.Exists(path) && !Directory.Exists(path))
                {
                    throw new CogNodeException("Path not found! File/Directory has not been mounted!");
                }

                // The attributes decide which list is used, so a path lands in only one of them;
                // mounting the same path again is ignored.
                if ((File.GetAttributes(path) & FileAttributes.Directory) == FileAttributes.Directory)
                {
                    if (!_directoryList.Contains(path))
                        _directoryList.Add(path);
                }
                else
                {
                    if (!_fileList.Contains(path))
                        _fileList.Add(pathstr);
                }
            }

            catch (CogNodeException)
            {
                // The not-found exception above is rethrown as is; other failures, such as errors
                // reading attributes, are wrapped.
                throw;
            }
            catch (Exception e)
            {
                throw new CogNodeException("An unknown error occured.", e);
            }
        }

        private void SetContentType(string filename)
        {
            // The extension is the text after the last dot: a.tar.gz gives gz. A name with no dot,
            // such as README, gives the whole name, since LastIndexOf returns -1 and index becomes
            // 0.
            var index = filename.LastIndexOf(".") + 1;
            var extension = filename.Substring(index, filename.Length - index);
            var type = Config.ConfigurationManager.FileHost.GetType(extension);

            if (type == null)
            {
                // The status is 415 and GetFile returns no file, so the client sees Unsupported
                // Media Type; a thrown exception would turn it into a 500 fault.
                WebOperationContext.OutgoingResponseStatusCode = HttpStatusCode.UnsupportedMediaType;
                return;
            }
            // Set only on success, so a 415 response gets no content type from this method.
            WebOperationContext.OutgoingResponseContentType = type;
        }
    }
}
