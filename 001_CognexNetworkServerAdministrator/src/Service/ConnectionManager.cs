/*
 * Lazily builds one shared control-service client from the configured service address on the first
 * read of Default, then returns that same instance on every later read.
 */
using Cognex.NetworkServer.ServiceBase.Internal;

namespace Cognex.NetworkServer.Administrator.Client.Service
{
    public class ConnectionManager
    {

        private static IControlServiceClient _service;
        public static IControlServiceClient Default
        {
            get
            {
                return _service ?? (_service = new CDSClient(SolutionConfiguration.ServiceAddress));
            }
        }

    }
}
