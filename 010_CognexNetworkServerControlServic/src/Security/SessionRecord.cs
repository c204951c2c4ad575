using System;

namespace Cognex.NetworkServer.ControlService.Application.Security
{
    /// <summary>
    /// What the audit knows of one request: when it came, from whom and where, and whether the
    /// client wants its errors as CDSException replies (header UseCDSException).
    /// </summary>
    public class SessionRecord
    {
        public SessionRecord(DateTime time, string user, string operation, string host, bool useCDSException)
        {
            Time = time;
            User = user;
            Operation = operation;
            Location = host;
            UseCDSException = useCDSException;
        }

        public DateTime Time { get; private set; }

        public string User { get; private set; }

        public string Operation { get; private set; }

        /// <summary>
        /// The client's address.
        /// </summary>
        public string Location { get; private set; }

        public bool UseCDSException { get; private set; }

        public override string ToString()
        {
            return string.Format("{0:s} {1}@{2} {3}", Time, User, Location, Operation);
        }
    }
}
