using Dratavo.RemoteControl.Server.Core;
using Dratavo.RemoteControl.Server.Interfaces;
using Dratavo.RemoteControl.Server.Protocol;
using System;
using System.Collections.Generic;
using System.Linq;
using Log = log4net.LogManager;
using ILog = log4net.ILog;

namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Keeps track of the Remote Control channel hosts
/// </summary>
public class RemoteControlServer
{
    /// <summary>
    /// Access to this list is unsynchronised, so Start and Stop calls must not overlap.
    /// </summary>
    private readonly IList<IChannelHost> hosts = new List<IChannelHost>();
    private static readonly ILog _logger = Log.GetLogger(typeof(RemoteControlServer));

    /// <summary>
    /// Registers the given hosts, replacing any host with the same address
    /// </summary>
    public void Start(IReadOnlyList<IChannelHost> hosts)
    {
        if (hosts == null)
        {
            throw new ArgumentNullException(nameof(hosts));
        }

        // Runs on every Start, which re-applies log4net's current level to Comm logging.
        Log4NetWriter.Init();

        foreach (IChannelHost host in hosts)
        {
            try
            {
                // A host with the same ServerAddress is only removed from the list and replaced.
                // No stop call is made on it.
                var currentHost = this.hosts.FirstOrDefault(x => x.ServerAddress == host.ServerAddress);
                if (currentHost != null)
                {
                    _logger.InfoFormat("RC host {0} is already running, stop it first", currentHost.ServerAddress);
                    this.hosts.Remove(currentHost);
                }
                this.hosts.Add(host);
                _logger.InfoFormat("started host {0}", host.ServerAddress);
            }
            catch (Exception ex)
            {
                // A failure for one host is logged and the loop moves on to the rest.
                _logger.Error(ex.Message);
                if (host != null)
                {
                    _logger.ErrorFormat(
                        System.Globalization.CultureInfo.InvariantCulture,
                        "failed to start host: {0}", host.ServerAddress);
                }
            }
        }
    }
    
    public void Stop()
    {
        this.hosts.Clear();
    }

    public IEnumerable<IChannelHost> GetAllHosts()
    {
        // Returns the live list rather than a copy. Enumerating it while Start or Stop changes it
        // throws.
        return this.hosts;
    }
    
    public void Stop(IChannelHost host)
    {
        if (host == null)
        {
            throw new ArgumentNullException(nameof(host));
        }

        // Logs even when the host was never registered. In that case Remove does nothing.
        _logger.InfoFormat("stopped host {0}", host.ServerAddress);
        this.hosts.Remove(host);
    }
}
