namespace Cognex.CogNode.Services
{
    /// <summary>
    /// Holds the latest data object and hands it out on request
    /// </summary>
    /// <typeparam name="DataType"></typeparam>
    internal class DataHost<DataType> : IDataHost<DataType>
    {
        /// <summary>
        /// Stays at the type's default until a value is set.
        /// </summary>
        private DataType _data;

        public DataType Data
        {
            set { _data = value; }
        }

        public DataType GetData()
        {
            return _data;
        }
    }
}
