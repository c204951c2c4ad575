/*
 * Declares an empty internal class in the audit namespace, with no members and no behavior.
 */
namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    internal class AuditMsgSystemEvent
    {
    }
}
