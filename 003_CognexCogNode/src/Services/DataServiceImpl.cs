namespace Cognex.CogNode.Services
{
    /// <summary>
    /// GET on node Uri + "/" + address returns the latest object given to RefreshData.
    /// </summary>
    internal class DataServiceImpl<DataType> : CogWebServiceHost<DataHost<DataType>>
    {
        private readonly string _address;

        public DataServiceImpl(string address)
            : base(new DataHost<DataType>())
        {
            _address = address;
        }

        public void RefreshData(DataType data)
        {
            _service.Data = data;
        }

        protected override void AddEndPoints()
        {
            _serviceHost.AddServiceEndpoint(typeof(IDataHost<DataType>), _binding, _cogNodeInfo.Uri + @"/" + _address);
        }
    }
}
