/*
 * Holds one name/value pair for an AuditMsgMethodCall, whose SerializeContent reads the internal
 * fields directly.
 */
namespace Cognex.NetworkServer.ControlService.Application.Audit
{
    public class AuditMsgMethodParam
    {
        public AuditMsgMethodParam(string paramName, object paramValue)
        {
            _paramName = paramName;
            _paramValue = paramValue;
        }

        internal string _paramName;
        internal object _paramValue;
    }
}
