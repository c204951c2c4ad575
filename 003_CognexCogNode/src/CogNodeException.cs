using System;

namespace Cognex.CogNode
{
    /// <summary>
    /// Raised for every failure of a node or of its services.
    /// </summary>
    public class CogNodeException : Exception
    {
        public CogNodeException(string message)
            : base(message)
        {
        }

        public CogNodeException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
