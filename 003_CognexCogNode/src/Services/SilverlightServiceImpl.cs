using Cognex.CogNode.Data;

namespace Cognex.CogNode.Services
{
    /// <summary>
    /// Serves the front end's folder at node Uri + "/" + name; that address alone returns
    /// index.html.
    /// </summary>
    internal class SilverlightServiceImpl : CogWebServiceHost<SilverlightFileHost>
    {
        private readonly UIInfo _uiInfo;

        public SilverlightServiceImpl(string name, string classname, string assemblyname, string path)
            : base(new SilverlightFileHost(path))
        {
            _uiInfo = new UIInfo(name, classname, assemblyname, path);
        }

        protected override void AddEndPoints()
        {
            _serviceHost.AddServiceEndpoint(typeof(ISilverlightHost), _binding, _cogNodeInfo.Uri + @"/" + _uiInfo.Name);
        }
    }
}
