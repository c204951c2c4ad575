/*
 * Public wrapper that creates the file-serving implementation and passes each Mount call straight
 * through; RegisterTo adds that implementation to a node's service list.
 */
namespace Cognex.CogNode.Services
{   
    /// <summary>
    /// Wrapper class to implement file server service
    /// </summary>
    public class FileService : IRegisterable
    {        
        public FileService()
        {
            _service = new FileServiceImpl();
        }

        public void Mount(string path)
        {
            _service.Mount(path);
        }

        public void RegisterTo(CogNode node)
        {
            node.AddService(_service);
        }

        private readonly FileServiceImpl _service;
    }
}
