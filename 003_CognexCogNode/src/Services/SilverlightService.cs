namespace Cognex.CogNode.Services
{
    /// <summary>
    /// Wrapper class to implement Silverlight server-based service.
    /// Each Silerlight service attaches to a user-defined path.
    /// </summary>
    public class SilverlightService : IRegisterable
    {
        /// <summary>
        /// Name, class and assembly describe the front end, and path is the folder served for it.
        /// </summary>
        public SilverlightService( string name, string classname, string assemblyname, string path )
        {
            _service = new SilverlightServiceImpl(name, classname, assemblyname, path);
        }

        public void RegisterTo(CogNode node)
        {
            node.AddService(_service);
        }

        private readonly SilverlightServiceImpl _service;
    }
}
