/*
 * Pings single hosts in the background and collects the ARP data of those that answer into
 * NetworkInfo, keyed by MAC address. Ping starts a dedicated thread that sends an asynchronous
 * ping with an AutoResetEvent as its user state, then blocks on that event. PingCompleted runs
 * when the reply, error or cancellation arrives, stores any results and sets the event so the
 * thread can end.
 */
using System;
using System.Collections.Concurrent;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text;
using System.Threading;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.NetStandardCommon.NetworkInventory;

namespace Dratavo.IoT.Protocols.Stacks.Rest.NetworkLocator
{
    public class NetworkScanner
    {
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Filled by PingCompleted from many ping threads at once, hence the concurrent dictionary;
        /// a later reply for the same MAC replaces the earlier entry.
        /// </summary>
        public ConcurrentDictionary<string, NetworkScanResult> NetworkInfo { get; private set; } = new ConcurrentDictionary<string, NetworkScanResult>();

        public NetworkScanner()
        {
            NetworkInfo.Clear();
        }

        public void Ping(string host, int timeout)
        {
            var buffer = Encoding.ASCII.GetBytes("hi all");
            var options = new PingOptions(32, true);
            new Thread(() =>
            {
                try
                {
                    var pingEvent = new AutoResetEvent(false);
                    var ping = new Ping();
                    ping.PingCompleted += PingCompleted;
                    ping.SendAsync(host, timeout, buffer, options, pingEvent);
                    // Keeps this thread alive until PingCompleted sets the event; nothing is
                    // returned to the caller of Ping, who sees results only through NetworkInfo.
                    pingEvent.WaitOne();
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
            }).Start();
        }

        public void PingCompleted(object sender, PingCompletedEventArgs e)
        {
            if (e.Cancelled)
            {
                Log.Debug("Ping canceled.");
                ((AutoResetEvent)e.UserState).Set();
            }

            if (e.Error != null)
            {
                Log.Debug($"Ping failed: {e.Error}");
                ((AutoResetEvent)e.UserState).Set();
            }

            if (e.Reply?.Status == IPStatus.Success && e.UserState != null)
            {
                // Looks up the ARP entry of the replying address; each returned MAC is stored with
                // its vendor name.
                var result = NetworkScannerHelper.GetMacAddress(e.Reply.Address.ToString());
                if (result!= null)
                {
                    foreach (var item in result)
                    {
                        var vendorName = NetworkScannerHelper.OrgUniqueIdentifierMap.GetVendor(item.MacAddress);
                        item.Manufacturer = vendorName;
                        NetworkInfo[item.MacAddress] = item;
                    }
                }
            }
            ((AutoResetEvent)e.UserState).Set();
        }
    }
}
