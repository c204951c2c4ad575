using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.LDAP.Client
{
    /// <summary>
    /// Failures of the device and device group managers; each value is a CDSException code, so
    /// the formatter's message for that code applies. Cast to int to build a CDSException.
    /// </summary>
    public enum LdapResponseStatus
    {
        NoDevicesFound = CDSException.ENTRY_TO_DELETE_NOT_FOUND,
        CannotDeleteRootDeviceGroup = CDSException.ROOT_DEVICE_DIRECTORY_CAN_NOT_BE_DELETED,
        CannotModifyNodeMissingCognexUID = CDSException.DEVICE_GROUP_HAS_NO_VALID_UID,
        GroupNotFoundbyName = CDSException.ERROR_GETTING_ID_BY_NAME
    }
}
