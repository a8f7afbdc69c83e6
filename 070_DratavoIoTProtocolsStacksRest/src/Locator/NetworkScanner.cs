namespace Dratavo.IoT.Protocols.Stacks.Rest.Locator
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Net.NetworkInformation;
    using System.Reflection;
    using System.Text;
    using System.Text.RegularExpressions;
    using System.Threading;

    using log4net;

    /// <summary>
    /// Holds the information of the network/connection.
    /// </summary>
    public class NetworkScanner
    {
        private readonly VendorMap orgUniqueIdentifierMap = new VendorMap();

        /// <summary>
        /// Gets or sets the arp entities.
        /// </summary>
        public ConcurrentDictionary<string, ArpEntity> NetworkInfo { get; set; } = new ConcurrentDictionary<string, ArpEntity>();

        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkScanner"/> class.
        /// </summary>
        public NetworkScanner()
        {
            // A failed load is only logged; the scanner is still constructed.
            if (!this.orgUniqueIdentifierMap.Initialize("Locator.oui-mac-prefix.txt"))
            {
                Log.Error("Failed to load oui file.");
            }
        }

        /// <summary>
        /// Pings the network.
        /// </summary>
        /// <param name="host">The host.</param>
        /// <param name="timeout">The timeout in milliseconds.</param>
        public void Ping(string host, int timeout)
        {
            byte[] buffer = Encoding.ASCII.GetBytes("hi all");
            PingOptions options = new PingOptions(32, true);

            new Thread(() => {
                try
                {
                    AutoResetEvent pingEvent = new AutoResetEvent(false);
                    Ping pingSender = new Ping();
                    pingSender.PingCompleted += this.PingCompleted;
                    // The event goes in as UserState because PingCompleted casts UserState back to
                    // AutoResetEvent to signal it.
                    pingSender.SendAsync(host, timeout, buffer, options, pingEvent);
                    // Blocks this thread until PingCompleted signals the event passed as user
                    // state, so each ping's result is handled before the thread ends.
                    pingEvent.WaitOne();
                }
                catch (Exception exception)
                {
                    // An unhandled exception on a plain Thread would end the process, so failures
                    // are only logged.
                    Log.Error(exception);
                }
            }).Start();
        }

        /// <summary>
        /// Handles the ping completed event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The event argument.</param>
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

            if (e.Reply != null && e.Reply.Status == IPStatus.Success && e.UserState != null)
            {
                var pair = GetMacAddress(e.Reply.Address.ToString());
                if (pair != null)
                {
                    foreach(ArpEntity entity in pair)
                    {
                        var manufacturer = this.orgUniqueIdentifierMap.GetVendor(entity.MacAddress);
                        entity.Manufacturer = manufacturer;
                        // Keyed by MAC, so a device seen again, even under a new IP, replaces its
                        // earlier entry.
                        this.NetworkInfo[entity.MacAddress] = entity;
                    }
                }
            }

            ((AutoResetEvent)e.UserState).Set();
        }

        /// <summary>
        /// Gets a mac address by ip address/host name. This information comes from the ARP table.
        /// </summary>
        /// <param name="ipAddress">The ip address or host name.</param>
        /// <returns>The mac address.</returns>
        private static List<ArpEntity> GetMacAddress(string ipAddress)
        {
            var process = new Process { StartInfo = { FileName = "arp", Arguments = "-a " + ipAddress, UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
            process.Start();
            
            // Reads all output before Close so the table is complete.
            string macIpPairs = process?.StandardOutput.ReadToEnd();
            process.Close();

            List< ArpEntity > pairs = new List<ArpEntity>();
            string pattern = @"(?<ip>([0-9]{1,3}\.?){4})\s*(?<mac>([a-f0-9]{2}-?){6})";
            foreach (Match match in Regex.Matches(macIpPairs, pattern, RegexOptions.IgnoreCase))
            {
                pairs.Add(
                    new ArpEntity
                    {
                        MacAddress = match.Groups["mac"].Value,
                        Ip = match.Groups["ip"].Value,
                    });
            }

            // Empty, not null, when no line matches.
            return pairs;
        }

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public class ArpEntity
        {
            public string Ip { get; set; }
            public string MacAddress { get; set; }
            public string Manufacturer { get; set; }
        }
    }
}
