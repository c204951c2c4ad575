namespace Cognex.CogNode.Services
{    
    /// <summary>
    /// User-callable wrapper for hosting service that returns data object on GET request
    /// </summary>
    /// <typeparam name="DataType"></typeparam>
    public class DataService<DataType> : IRegisterable
    {
        /// <summary>
        /// Address at which GET returns the most recent object.
        /// </summary>
        public DataService(string address)
        {
            _service = new DataServiceImpl<DataType>( address);
        }
        
        /// <summary>
        /// Replaces the object returned by later requests.
        /// </summary>
        public void RefreshData(DataType data)
        {
            _service.RefreshData(data);
        }
        
        public void RegisterTo(CogNode node)
        {
            node.AddService(_service);
        }

        private readonly DataServiceImpl<DataType> _service;
    }
}
