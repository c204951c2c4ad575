/*
 * Registers this node's info with a local advertiser service over a named pipe, and removes it
 * again on stop. Start opens a fresh channel factory, calls AddCogNode, and turns a refusal, a
 * missing endpoint or a timeout into a CogNodeException. Stop contacts the advertiser only if
 * Start recorded success, and it logs failures instead of throwing them. Both methods close the
 * factory on success; in finally they abort it unless it is already closed or faulted.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using Cognex.CogNode.Data;

namespace Cognex.CogNode.Services
{
    internal class AdvertiserRegistrationService : IService
    {
        /// <summary>
        /// Each instance keeps its own node's info; the constructor and Info set what it registers
        /// and removes.
        /// </summary>
        CogNodeInfo _info;

        /// <summary>
        /// Set only from AddCogNode's reply; if that call throws, the flag keeps its previous
        /// value.
        /// </summary>
        bool _registrationSuccessful;

        public AdvertiserRegistrationService(CogNodeInfo info)
        {
            _info = info;
        }

        /// <summary>
        /// Start and Stop both connect here using a named pipe binding with security mode None.
        /// </summary>
        public const string EndpointAddress = "net.pipe://localhost/advertiser";

        public void Start()
        {
            ChannelFactory<IAdvertiser> channelFactory = null;

            try
            {
                Trace.TraceInformation("Registering in Cognex Service Advertiser.");
                channelFactory = new ChannelFactory<IAdvertiser>(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(EndpointAddress));

                IAdvertiser advertiserProxy = channelFactory.CreateChannel();
                // A false reply means the advertiser refused the node; the error message points to
                // a duplicate name as a likely cause.
                _registrationSuccessful = advertiserProxy.AddCogNode(_info);
                if (!_registrationSuccessful)
                {
                    // The factory has not been closed yet at this point, so finally aborts it.
                    throw new CogNodeException("Could not register CogNode into Cognex Service Advertiser. It is possible that a CogNode with the same name is already registered.");
                }
                channelFactory.Close();
            }
            catch (EndpointNotFoundException e)
            {
                throw new CogNodeException("Service not found! Please make sure Cognex Service Advertiser is running!", e);
            }
            catch (TimeoutException e)
            {
                throw new CogNodeException("Could not communicate with Cognex Service Advertiser.", e);
            }
            finally
            {
                // After a successful Close the state is Closed, so Abort runs only when an
                // exception left the factory open.
                if (channelFactory != null && channelFactory.State != CommunicationState.Faulted && channelFactory.State != CommunicationState.Closed)
                {
                    channelFactory.Abort();
                }
            }
        }

        public void Stop()
        {
            // Skipping here keeps a node that never registered from removing an entry it does not
            // own.
            if (!_registrationSuccessful)
            {
                return;
            }

            ChannelFactory<IAdvertiser> channelFactory = null;

            try
            {
                Trace.TraceInformation("Unregistering from Cognex Service Advertiser.");
                channelFactory = new ChannelFactory<IAdvertiser>(new NetNamedPipeBinding(NetNamedPipeSecurityMode.None), new EndpointAddress(EndpointAddress));
                IAdvertiser advertiserProxy = channelFactory.CreateChannel();
                // Removal is by name only, so the name must still match the one sent to
                // AddCogNode.
                advertiserProxy.RemoveCogNode(_info.Name);
                channelFactory.Close();
            }
            catch (EndpointNotFoundException)
            {
                Trace.TraceWarning(@"Service not found. Cognex Service Advertiser is no longer available!");
            }
            catch (TimeoutException)
            {
                Trace.TraceWarning(@"Timeout. Could not communicate with Cognex Service Advertiser.");
            }
            catch (Exception e)
            {
                // Any other failure is logged too, so stopping goes on without an exception from
                // the call.
                Trace.TraceWarning(e.Message);
            }
            finally
            {
                if (channelFactory != null && channelFactory.State != CommunicationState.Faulted && channelFactory.State != CommunicationState.Closed)
                {
                    channelFactory.Abort();
                }
            }
        }

        /// <summary>
        /// Write-only; a value set after Start makes Stop remove under the new name.
        /// </summary>
        public CogNodeInfo Info { set { _info = value; } }
    }
}
