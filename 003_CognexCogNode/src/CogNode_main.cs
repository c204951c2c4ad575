/*
 * Builds a node that owns an ordered list of services. The list starts with an info service built
 * from the node's name, version, address and port, followed by an advertiser registration service
 * unless the node is standalone. Callers attach more services with the + operator, which goes
 * through AddService so each service receives the shared node info. Start runs the services in the
 * order added, and Stop runs them in reverse.
 */
using System;
using System.Collections.ObjectModel;
using Cognex.CogNode.Data;
using Cognex.CogNode.Services;

namespace Cognex.CogNode
{
    // --------------------------------------
    // 
    //    CogNode Class Declaration
    // 
    // --------------------------------------

    public class CogNode
    {
        public CogNode(string name, Version version, string description, 
                       ushort port = 50000, string ipAddress = null, bool ssl = false, bool standalone = false)
        {
            try
            {
                if (name == null || description == null)
                {
                    throw new ArgumentNullException();
                }

                // Without an explicit address, the first local IPv4 address is used; a failure
                // there is wrapped like any other failure below.
                var localAddress = ipAddress ?? Utility.NetworkHelper.GetLocalIPAddress();
                _services = new ServiceCollection();
                _cogNodeInfo = new CogNodeInfo(name, version, description, localAddress, port, ssl);
                AddService(new InfoServiceImpl(_cogNodeInfo));
                if (!standalone)
                {
                    AddService(new AdvertiserRegistrationService(_cogNodeInfo));
                }
            }
            catch (Exception e)
            {
                throw new CogNodeException("Could not create CogNode.", e);
            }      
        }

        public static CogNode operator +(CogNode node, IRegisterable service)
        {
            service.RegisterTo(node);
            return node;
        }

        /// <summary>
        /// Info is set before the service is listed, since hosts build their endpoints from it at
        /// Start.
        /// </summary>
        internal void AddService(IService service)
        {
            service.Info = _cogNodeInfo;
            _services.Add(service);
        }

        public void Start()
        {
            // An exception from one service's Start propagates out of the loop, and later services
            // are not started.
            foreach (var service in _services)
            {
                service.Start();
            }   
        }

        public void Stop()
        {
            var count = _services.Count;
            // Reverse order mirrors Start, so the info service added first is stopped last.
            for (var i = count - 1; i >= 0 ; i--)
            {
                _services[i].Stop();
            }    
        }

        private readonly CogNodeInfo _cogNodeInfo;
        private readonly ServiceCollection _services;
    }    

    class ServiceCollection : Collection<IService> {}
}
