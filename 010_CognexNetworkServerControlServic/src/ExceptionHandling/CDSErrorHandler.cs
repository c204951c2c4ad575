/*
 * WCF service behavior that installs itself as the error handler on every channel dispatcher. When
 * the host validates, it also checks that each operation declares a WebFault fault contract.
 * HandleError logs each exception to the Windows event log and marks the current web response as
 * 500, using the exception message as the status description. ProvideFault does the same for a
 * FaultException. Validate throws InvalidOperationException for any operation outside metadata
 * exchange endpoints that lacks a WebFault fault contract, so such an operation prevents the host
 * from opening.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.ServiceModel.Web;

namespace Cognex.NetworkServer.ControlService.Application.ExceptionHandling
{
    public class CDSErrorHandler : IErrorHandler, IServiceBehavior
    {
        #region IErrorHandler Members
        public bool HandleError(Exception error)
        {
           // Logging happens before the context check, so errors that have no web response to mark
           // are still recorded.
           EventLog.WriteEntry("Cognex Network Service", error.ToString(), EventLogEntryType.Error);

            // Mono calls this outside any operation for a URL no operation takes: there is no
            // response to mark (a NullReferenceException here ends the process); the web
            // behaviour's own handler answers 404.
            if (WebOperationContext.Current == null)
            {
                return false;
            }

            //Let WCF know that the error has been handled
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
            WebOperationContext.Current.OutgoingResponse.StatusDescription = error.Message;

            // Returning true keeps WCF from aborting the session and instance context because of
            // this error.
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion ver, ref Message msg)
        {
            // msg is left as WCF built it. Only a FaultException with a live web context has its
            // response marked 500 with the exception message.
            if (error is FaultException && WebOperationContext.Current != null)
            {
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.InternalServerError;
                WebOperationContext.Current.OutgoingResponse.StatusDescription = error.Message;
            }
        }
        #endregion

        #region IServiceBehavior Members
        public void AddBindingParameters(ServiceDescription description, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters)
        {
        }
        
        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            Console.WriteLine("The FaultBehavior has been applied.");
            // Each dispatcher is cast to ChannelDispatcher and receives this same handler
            // instance.
            foreach (var channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)channelDispatcherBase).ErrorHandlers.Add(this);
            }
        }

        public void Validate(ServiceDescription description, ServiceHostBase serviceHostBase)
        {
            Console.WriteLine("Validate is called.");
            foreach (var endpoint in description.Endpoints)
            {
                if (endpoint.Contract.Name.Equals("IMetadataExchange") &&
                    endpoint.Contract.Namespace.Equals("http://schemas.microsoft.com/2006/04/mex"))
                {
                    // metadata exchange endpoints are not required to declare WebFault contracts
                    continue;
                }

                foreach (var operation in endpoint.Contract.Operations)
                {
                    // The two checks give different messages. An operation with no fault contracts
                    // at all is named in the message, while one whose faults are all of other
                    // types gets the generic message.
                    if (operation.Faults.Count == 0)
                    {
                        throw new InvalidOperationException(string.Format(
                                        "This FaultBehavior requires a FaultContractAttribute(typeof(WebFault)) in each operation contract. " +
                                        "The \"{0}\" operation contains no FaultContractAttribute.", operation.Name
                                   ));
                    }

                    var hasContractFault = false;
                    // The loop does not stop at a match; a single WebFault among the declared
                    // faults is enough.
                    foreach (var fault in operation.Faults)
                    {
                        if(fault.DetailType.Equals(typeof(ServiceBase.Internal.ExceptionHandling.WebFault)))
                        {
                            hasContractFault = true;
                        }
                    }
               
                    if (hasContractFault == false)
                    {
                        throw new InvalidOperationException(
                            "This FaultBehavior requires a FaultContractAttribute(typeof(WebFault)) in an operation contract.");
                    }
                }
            }
        }
        #endregion

    }
}
