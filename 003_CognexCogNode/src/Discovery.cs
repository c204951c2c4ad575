/*
 * Discovery wraps a CnxCogNamerListener. RefreshHosts starts a background checker thread and asks
 * the listener to search. While subscribed through Start, each listener change pushes _lastRefresh
 * forward. The checker polls until no change has arrived within the configured timeout, then
 * raises HostsDiscovered once with the listener's hosts converted to CogNamerDevice. The static
 * Resolve methods look up a single device by address or name without using the listener.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Threading;
using Cognex.Cnx.Common;
using Cognex.Cnx.Net.Implementation;
using Cognex.Cnx.Net.Implementation.Attributes;
using Cognex.CogNode.Configuration;
using Cognex.CogNode.Data;

namespace Cognex.CogNode
{
    public class Discovery
    {
        public delegate void HostsDiscoveredHandler(ICollection<CogNamerDevice> hosts);

        public event HostsDiscoveredHandler HostsDiscovered;

        /// <summary>
        /// Write-only. Each cast keeps the numeric value, so DataManAny (0x500) reaches the
        /// listener as 0x500.
        /// </summary>
        public CogNamerDevice.DeviceType[] Filter
        {
            set
            {
                CnxNetworkDeviceType[] filter = new CnxNetworkDeviceType[value.Length];
                for (int i = 0; i < value.Length; ++i)
                {
                    filter[i] = (CnxNetworkDeviceType) value[i];
                }
                _listener.DeviceTypes = filter;
            }
        }

        private readonly CnxCogNamerListener _listener;
        /// <summary>
        /// Time of the last refresh request or host change. It is written by RefreshHosts and the
        /// listener event, and read by the checker thread.
        /// </summary>
        private DateTime _lastRefresh;
        private Thread _hostsCheckerThread;
        private readonly ManualResetEvent _threadStoppingEvt;

        public Discovery()
        {
            _listener = new CnxCogNamerListener();
            _threadStoppingEvt = new ManualResetEvent(false);
        }

        /// <summary>
        /// Only subscribes to change notifications and clears an earlier Stop; no search happens
        /// until RefreshHosts is called.
        /// </summary>
        public void Start()
        {
            _listener.HostsChanged += _listener_HostsChanged;
            _threadStoppingEvt.Reset();

            Trace.TraceInformation("Started");
        }

        /// <summary>
        /// Setting the stop event ends a running checker at its next wait. The event is
        /// manual-reset and only Start resets it, so until then any later checker thread exits
        /// after a single check.
        /// </summary>
        public void Stop()
        {
            _listener.HostsChanged -= _listener_HostsChanged;

            _threadStoppingEvt.Set();

            Trace.TraceInformation("Stopped");
        }

        void _listener_HostsChanged(object sender, PropertyChangedEventArgs e)
        {
            _lastRefresh = DateTime.Now;
        }

        public void RefreshHosts()
        {
            // Only one checker runs at a time. A call while it is alive is ignored entirely, and
            // the listener is not refreshed.
            if (_hostsCheckerThread != null && _hostsCheckerThread.IsAlive)
            {
                return;
            }

            Trace.TraceInformation("Starting discovery...");

            // This is set before the thread starts, so the checker measures the timeout from this
            // request rather than from an older value.
            _lastRefresh = DateTime.Now;

            _hostsCheckerThread = new Thread(HostsChecker);
            _hostsCheckerThread.Start();

            _listener.Refresh();
        }

        void HostsChecker()
        {
            do
            {
                // With Timeout 2000 ms and the last change 2500 ms ago, this branch reports the
                // hosts and exits. Otherwise the loop waits PollFrequency ms. If the stop event is
                // set, the loop ends without raising the event.
                if (
                    !(DateTime.Now.Subtract(_lastRefresh) <=
                      TimeSpan.FromMilliseconds(ConfigurationManager.Discovery.Timeout)))
                {
                    // The handler is copied to a local, so an unsubscribe between the null check
                    // and the call cannot cause a null invocation.
                    HostsDiscoveredHandler handler = HostsDiscovered;
                    if (handler != null)
                    {
                        handler(ConvertDevices(_listener.Hosts));
                    }
                    break;
                }
            } while (!_threadStoppingEvt.WaitOne(ConfigurationManager.Discovery.PollFrequency));
        }

        private static ICollection<CogNamerDevice> ConvertDevices(
            IEnumerable<CnxCogNamerDevice> devices)
        {
            List<CogNamerDevice> devs = new List<CogNamerDevice>();

            foreach (CnxCogNamerDevice device in devices)
            {
                devs.Add(CogNamerDevice.FromCnxCogNamerDevice(device));
            }

            return devs;
        }

        public static CogNamerDevice Resolve(IPAddress ip)
        {
            CnxCogNamerDevice cnxDevice = CnxCogNamerResolver.Resolve(ip);

            // When the resolver finds no device, the result is null.
            return cnxDevice == null ? null : CogNamerDevice.FromCnxCogNamerDevice(cnxDevice);
        }

        public static CogNamerDevice Resolve(string name)
        {
            CnxCogNamerDevice cnxDevice = CnxCogNamerResolver.Resolve(name);

            return cnxDevice == null ? null : CogNamerDevice.FromCnxCogNamerDevice(cnxDevice);
        }
    }
}
