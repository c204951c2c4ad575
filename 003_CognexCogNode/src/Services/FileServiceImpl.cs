namespace Cognex.CogNode.Services
{
    /// <summary>
    /// Serves the mounted files at the root of the node's port: the request path is the file's path
    /// relative to the current folder, e.g. http://10.0.0.5:52443/Help/index.html.
    /// </summary>
    internal class FileServiceImpl : CogWebServiceHost<FileHost>
    {
        public FileServiceImpl()
            : base(new FileHost())
        {
        }

        public void Mount(string path)
        {
            _service.Mount(path);
        }

        protected override void AddEndPoints()
        {
            var root = (_cogNodeInfo.Ssl ? "https" : "http") + "://" + _cogNodeInfo.IPAddress + ":" + _cogNodeInfo.Port + "/";
            _serviceHost.AddServiceEndpoint(typeof(IFileHost), _binding, root);
        }
    }
}
