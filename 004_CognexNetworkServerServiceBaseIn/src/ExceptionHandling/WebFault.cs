#if !SILVERLIGHT
using System;
using System.Runtime.Serialization;

namespace Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling
{
    /// <summary>
    /// Fault detail type every operation declares with [FaultContract(typeof(WebFault))]; also
    /// thrown when a request fails authentication.
    /// </summary>
    [Serializable]
    public class WebFault : Exception
    {
        public WebFault(string message)
            : base(message)
        {
        }

        protected WebFault(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }
    }
}
#endif
