using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.LDAP.Client
{
    public static class CentralizedDataStore
    {
        /// <summary>
        /// Failures of the privilege manager; each value is a CDSException code. Cast to int to
        /// build a CDSException.
        /// </summary>
        public enum DBErrors
        {
            DB_E_INVALIDSEARCHITERATOR = CDSException.TOO_MANY_RESULTS,
            DB_E_PRIVILEGELOCKED = CDSException.ALL_PRIVILEGES_CAN_NOT_BE_DELETED,
            DB_E_INVALIDARG = CDSException.PRIVILEGE_HAS_NO_VALID_UID,
            DB_E_PRIVILEGEALREADYEXIST = CDSException.PRIVILEGE_NAME_INUSE
        }
    }
}
