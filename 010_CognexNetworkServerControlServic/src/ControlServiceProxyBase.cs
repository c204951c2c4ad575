/*
 * Base for the control-service proxies, supplying the one static reader/writer lock they share,
 * their exception-to-HTTP-status mapping and audit sending. HandleException writes each exception
 * to the Windows event log, then picks a status description by exception type.
 * InternalSetReponseStatus applies it as HTTP 500 only when a WCF web operation context exists.
 * SendAuditMsg logs the message locally first and then sends it, both tagged with the current
 * session's user and location.
 */
using System;
using System.Diagnostics;
using System.Security;
using System.ServiceModel.Web;
using System.Threading;
using Cognex.NetworkServer.ControlService.Application.Audit;
using Cognex.NetworkServer.ControlService.Application.Security;
using Cognex.NetworkServer.ServiceBase.Internal.ExceptionHandling;

namespace Cognex.NetworkServer.ControlService.Application
{
    public abstract class ControlServiceProxyBase
    {
        protected void HandleException(Exception ex)
        {
            EventLog.WriteEntry("Cognex Network Service", "Exception: \n" + ex, EventLogEntryType.Error);

            // A CDSException supplies its own status text. Other exceptions fall through to "-1;"
            // plus the message, e.g. a message "Timeout" becomes "-1;Timeout".
            if (ex is CDSException) { InternalSetReponseStatus((ex as CDSException).ToHTTPStatusMessage()); return; }
            if (ex is SecurityException) { SetReponseStatus(CDSException.OPERATION_NOT_PERMITTED); return; }

            SetReponseStatus(ex.Message);
        }

        protected void SetReponseStatus(CDSException ex)
        {
            InternalSetReponseStatus(ex.ToHTTPStatusMessage());
        }

        protected void SetReponseStatus(int errorCode)
        {
            InternalSetReponseStatus(errorCode.ToString());
        }

        /// <summary>
        /// A null description gives "-1;", since interpolating null adds nothing.
        /// </summary>
        protected void SetReponseStatus(string statusDesciption = null)
        {
            InternalSetReponseStatus($"-1;{statusDesciption}");
        }

        protected void SendAuditMsg(AuditMsgBase msg)
        {
            // The message is logged before sending, so a local record exists even if sending then
            // throws. Both calls read SessionManager.CurrentSession.
            AuditMsgLogger.LogAuditMsg(msg, SessionManager.CurrentSession.User, SessionManager.CurrentSession.Location);
            AuditMsgSender.SendAuditMsg(msg, SessionManager.CurrentSession.User, SessionManager.CurrentSession.Location);
        }

        private void InternalSetReponseStatus(string statusDesciption)
        {
            // Outside a web request there is no context, so the status is silently dropped and
            // only the event-log entry remains.
            if (WebOperationContext.Current != null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = statusDesciption;
            }
        }

        /// <summary>
        /// Static, so all derived proxies and all their instances share this one lock.
        /// </summary>
        protected static ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();
    }
}
