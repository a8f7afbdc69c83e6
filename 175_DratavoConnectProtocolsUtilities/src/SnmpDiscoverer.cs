using Dratavo.Connect.Common.Logging;

using static Dratavo.Connect.Protocols.Utilities.PACommon.NetworkHelper;

namespace Dratavo.Connect.Protocols.Utilities.SnmpDiscoverer;

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;

/// <summary>
/// Class to discover SNMP V2 agents on a subnet.
/// </summary>
/// <remarks>
/// This class is designed to be used by a single search session. Do not reuse instances across multiple searches.
/// </remarks>
public class SnmpDiscoverer
{
    public delegate Task OnSnmpAgentFoundTask(SnmpAgentInfo agentInfo, CancellationToken ct = default);

    public OnSnmpAgentFoundTask OnAgentFound;

    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    /// <summary>
    /// Discover SNMP V2 agents on the network using unicast requests to each IP in the subnet.
    /// </summary>
    /// <param name="publicCommunityStrings">List of public community strings to use for discovery.</param>
    /// <param name="privateCommunityStrings">
    /// List of private community strings corresponding to the public community strings. Must be the same length as <paramref name="publicCommunityStrings"/> if not null.
    /// </param>
    /// <param name="networkAddress">Address of the subnet to search.</param>
    /// <param name="broadcastAddress">Broadcast address of the subnet to search.</param>
    /// <param name="variables">List of variables to request from discovered SNMP agents.</param>
    /// <param name="maxAddressesForDiscovery">Maximum number of addresses of the subnet to query.</param>
    /// <param name="cancellationToken">
    /// Cancellation token to stop the search early. Note that if this is cancelled while a OnSnmpAgentFoundTask is executing, the behavior of that task is undefined.
    /// </param>
    /// <param name="port">Port on which the SNMP agents listen. Typically port 161.</param>
    /// <param name="timeout">Time in milliseconds to wait for responses to unicast requests for each public/private community string pair.</param>
    /// <returns>True if the search completed, false if the input was invalid or an error occurred.</returns>
    public async Task<bool> MulticastSearchForSnmpV2AgentsUntilTimeoutAsync(
        IList<string> publicCommunityStrings, IList<string> privateCommunityStrings,
        IPAddress networkAddress, IPAddress broadcastAddress,
        IList<Variable> variables,
        int maxAddressesForDiscovery = 254,
        CancellationToken cancellationToken = default,
        int port = 161, int timeout = 30000)
    {
        if (!VerifyPublicAndPrivateStringCounts(publicCommunityStrings, privateCommunityStrings))
        {
            return false;
        }

        try
        {
            // Keyed by IP string and shared by all tasks of this search, so a device is reported
            // at most once per call.
            var snmpDevicesOnSubnetByIp = new ConcurrentDictionary<string, SnmpAgentInfo>();
            var unicastDiscoveryTasks = new List<Task>();

            // Combine public and private community strings into pairs and remove duplicates.
            var publicToPotentialPrivateCommunityStrings = MapPublicCommunityStringsToPrivateCommunityStrings(publicCommunityStrings, privateCommunityStrings);
            Log.Info($"Searching searching for SNMP V2 agents on subnet via multicast, port {port}, network address: {networkAddress}, broadcast address: {broadcastAddress}, max addresses for discovery: {maxAddressesForDiscovery}, number of public community strings: {publicCommunityStrings.Count}, timeout: {timeout}ms");
            // Take caps the probe count; addresses beyond maxAddressesForDiscovery are never
            // queried even if the subnet is larger.
            foreach (var address in GetAllAddressesOnSubnet(networkAddress, broadcastAddress).Take(maxAddressesForDiscovery))
            {
                // Checked before queuing so no new tasks start after cancellation; tasks already
                // queued observe the token themselves.
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Send GET request with unicast to the IP for each public community string.
                foreach (var (publicCommunityString, potentialPrivateCommunityStrs) in publicToPotentialPrivateCommunityStrings)
                {
                    if (cancellationToken.IsCancellationRequested)
                    {
                        break;
                    }

                    // One task per address and community-string pair, all started at once; 254
                    // addresses with 3 public strings gives 762 concurrent requests.
                    unicastDiscoveryTasks.Add(Task.Run(async () =>
                    {
                        await RunUnicastDiscoveryAsync(address, port, publicCommunityString, potentialPrivateCommunityStrs, variables, timeout, cancellationToken, snmpDevicesOnSubnetByIp)
                            .ConfigureAwait(false);
                    }));
                }
            }

            // Wait until all unicasts time out or have otherwise returned before returning.
            await Task.WhenAll(unicastDiscoveryTasks).ConfigureAwait(false);
            Log.Info($"Finished searching for SNMP V2 agents on subnet via multicast, port {port}, network address: {networkAddress}, broadcast address: {broadcastAddress}, max addresses for discovery: {maxAddressesForDiscovery}" +
                $"; number of agents found: {snmpDevicesOnSubnetByIp.Values.Count}");
            return true;
        }
        catch (Exception e)
        {
            Log.Error("Exception when discovering SNMP V2 agents on the network", e);
            return false;
        }
    }

    /// <summary>
    /// Broadcast for SNMP V2 agents on the network, waiting for one with a good public community string.
    /// </summary>
    /// <param name="publicCommunityStrings">
    /// List of public community strings to use for discovery. Agents responding to a public string are reported with the private strings paired with it.
    /// </param>
    /// <param name="privateCommunityStrings">
    /// List of private community strings corresponding to the public community strings. 
    /// Must be the same length as <paramref name="publicCommunityStrings"/> if not null.
    /// Can be null, in which case we will not check for private community strings. An empty private community string may still be used.
    /// </param>
    /// <param name="cancellationToken">
    /// Cancellation token to stop the search early. Note that if this is cancelled while a OnSnmpAgentFoundTask is executing, the behavior of that task is undefined.
    /// </param>
    /// <param name="broadcastAddress">
    /// Address to use as the destination for broadcast messages.
    /// </param>
    /// <param name="port">Port on which the SNMP agents listen. Typically port 161.</param>
    /// <param name="timeout">Time in milliseconds to wait for responses to the broadcast.</param>
    /// <returns>True if the search completed, false if the input was invalid or an error occurred.</returns>
    public async Task<bool> BroadcastSearchForSnmpV2AgentsUntilTimeoutAsync(
        IList<string> publicCommunityStrings, IList<string> privateCommunityStrings,
        CancellationToken cancellationToken = default,
        string broadcastAddress = "255.255.255.255",
        int port = 161,
        int timeout = 30000)
    {
        if (!VerifyPublicAndPrivateStringCounts(publicCommunityStrings, privateCommunityStrings))
        {
            return false;
        }

        CancellationTokenSource mainCts = null;
        CancellationTokenSource timeoutCts = null;
        try
        {
            var snmpDevicesOnSubnetByIp = new ConcurrentDictionary<string, SnmpAgentInfo>();
            var discoveryTasks = new List<Task>();

            // Combine public and private community strings into pairs and remove duplicates.
            var publicToPotentialPrivateCommunityStrings = MapPublicCommunityStringsToPrivateCommunityStrings(publicCommunityStrings, privateCommunityStrings);
            Log.Info($"Searching for SNMP V2 agents on broadcast address {broadcastAddress}, port {port}, number of public community strings: {publicCommunityStrings.Count}, timeout: {timeout}ms");

            var broadcastEndpoint = new IPEndPoint(IPAddress.Parse(broadcastAddress), port);

            // The timeout token ends the broadcast wait; reaching it is the normal end of the
            // search, not a failure.
            timeoutCts = new CancellationTokenSource(timeout);
            timeoutCts.CancelAfter(timeout);
            mainCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);
            var mainCt = mainCts.Token;
            try
            {
                // Send broadcast message and wait for timeout for responses from agents.
                foreach (var (publicCommunityString, potentialPrivateCommunityStrs) in publicToPotentialPrivateCommunityStrings)
                {
                    var discoverer = new Discoverer();
                    // The handler captures the community pair for this discoverer, so each agent
                    // is reported with the strings it actually answered to.
                    discoverer.AgentFound += (_, args) => OnSnmpAgentFoundInternal(_, args, snmpDevicesOnSubnetByIp, publicCommunityString, potentialPrivateCommunityStrs, mainCt);
                    // One broadcast per distinct public string, all sharing the same linked token
                    // so timeout or caller cancellation stops them together.
                    discoveryTasks.Add(discoverer.DiscoverAsync(VersionCode.V2, broadcastEndpoint, new OctetString(publicCommunityString), mainCt));
                }

                await Task.WhenAll(discoveryTasks).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // do nothing, expected behavior
            }

            Log.Info($"Finished searching for SNMP V2 agents on broadcast address {broadcastAddress}, port {port}; number of agents found: {snmpDevicesOnSubnetByIp.Values.Count}");
            return true;
        }
        catch (Exception e)
        {
            Log.Error("Exception when discovering SNMP V2 agents on the network", e);
            return false;
        }
        finally
        {
            timeoutCts?.Dispose();
            mainCts?.Dispose();
        }
    }

    private async Task RunUnicastDiscoveryAsync(
        IPAddress address, int port, string publicCommunityString, IList<string> potentialPrivateCommunityStrs, IList<Variable> variables,
        int timeout, CancellationToken cancellationToken, ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp
    )
    {
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Each request gets its own timeout, linked with the caller's token, so one unresponsive
        // address cannot hold up the others beyond timeout milliseconds.
        var timeoutCts = new CancellationTokenSource(timeout);
        timeoutCts.CancelAfter(timeout);
        var cts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        var ct = cts.Token;
        try
        {
            var endpoint = new IPEndPoint(address, port);
            var response = await Messenger.GetAsync(VersionCode.V2, endpoint, new OctetString(publicCommunityString), variables, ct).ConfigureAwait(false);
            Log.Debug($"SNMP V2 agent found at {endpoint}");

            // Check that the variables requested are the ones we got back. Variables the agent does not have are reported as
            // NoSuchObject or NoSuchInstance and are excluded before comparing.
            var addressString = address.ToString();
            // Agents report unknown OIDs as NoSuchObject or NoSuchInstance values instead of
            // failing, so these are dropped before the count check.
            response = response.Where(r => r.Data.TypeCode is not SnmpType.NoSuchObject and not SnmpType.NoSuchInstance).ToList();
            // Only agents that return a real value for every requested variable are reported; a
            // partial match is treated as the wrong device.
            if (response.Count == variables.Count)
            {
                var agentInfo = new SnmpAgentInfo
                {
                    IpAddress = addressString,
                    PublicCommunityString = publicCommunityString,
                    PotentialPrivateCommunityStrings = potentialPrivateCommunityStrs,
                    Variables = response
                };

                ExecuteOnAgentFoundForNewAgent(snmpDevicesOnSubnetByIp, agentInfo, ct);
            }
            else
            {
                Log.Debug($"SNMP V2 agent with IP {addressString} did not respond with all variables being searched for (expected: {variables.Count}, received: {response.Count}), skipping");
            }
        }
        catch (OperationCanceledException)
        {
            // do nothing, ignore the agent
        }
        catch (System.Net.Sockets.SocketException e)
        {
            // Ignore connection reset errors, as these are expected for non-SNMP agents on the network.
            if (e.SocketErrorCode != System.Net.Sockets.SocketError.ConnectionReset)
            {
                throw;
            }
        }
        finally
        {
            timeoutCts.Dispose();
            cts.Dispose();
        }
    }

    private void OnSnmpAgentFoundInternal(object sender, AgentFoundEventArgs e, ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp, string publicCommunity, IList<string> privateCommunityStrs, CancellationToken ct)
    {
        // Responses arriving after cancellation are dropped, so no new agents are recorded or
        // reported once the search is stopping.
        if (ct.IsCancellationRequested)
        {
            return;
        }

        Log.Debug($"SNMP V2 agent found at {e.Agent}");

        var address = e.Agent.Address.ToString();
        var agentInfo = new SnmpAgentInfo
        {
            IpAddress = address,
            PublicCommunityString = publicCommunity,
            PotentialPrivateCommunityStrings = privateCommunityStrs,
            Description = e.Variable?.Data.ToString()
        };

        ExecuteOnAgentFoundForNewAgent(snmpDevicesOnSubnetByIp, agentInfo, ct);
    }

    /// <summary>
    /// A null private list is allowed; an empty or null public list is not, since nothing could be
    /// probed.
    /// </summary>
    private static bool VerifyPublicAndPrivateStringCounts(IList<string> publicCommunityStrings, IList<string> privateCommunityStrings)
    {
        if (publicCommunityStrings == null || publicCommunityStrings.Count == 0)
        {
            Log.Error("No public community strings were provided for the search");
            return false;
        }

        if (privateCommunityStrings is not null && publicCommunityStrings.Count != privateCommunityStrings.Count)
        {
            Log.Error($"Number of private community strings does not match the number of public community strings (public: {publicCommunityStrings.Count}, private: {privateCommunityStrings.Count})");
            return false;
        }

        return true;
    }

    private static Dictionary<string, List<string>> MapPublicCommunityStringsToPrivateCommunityStrings(IList<string> publicCommunityStrings, IList<string> privateCommunityStrings)
    {
        if (privateCommunityStrings is null)
        {
            // Private strings list can be null, in that case we will not check for private community strings. An empty private community string may still be used.
            return publicCommunityStrings.Distinct().ToDictionary(publicStr => publicStr, _ => new List<string>());
        }

        // Zip pairs by position, so the lists must be the same length (checked earlier). Grouping
        // by public string merges duplicates, e.g. public [a, a, b] with private [x, y, x] gives
        // a→[x, y], b→[x].
        return publicCommunityStrings.Zip(privateCommunityStrings)
            .GroupBy(x => x.First)
            .ToDictionary(g => g.Key, g => g.Select(x => x.Second).Distinct().ToList());
    }

    private void ExecuteOnAgentFoundForNewAgent(ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp, SnmpAgentInfo agentInfo, CancellationToken ct)
    {
        // TryAdd is the only dedup point: the first response per IP wins, whichever community
        // string or task produced it, so later matches for the same device never reach the
        // callback.
        if (!snmpDevicesOnSubnetByIp.TryAdd(agentInfo.IpAddress, agentInfo))
        {
            Log.Debug($"SNMP V2 agent with IP {agentInfo.IpAddress} was already found in the current network search, skipping");
            return;
        }

        if (OnAgentFound is not null)
        {
            // If the agent found callback is set, execute it asynchronously.
            _ = Task.Run(async () => await OnAgentFound(agentInfo, ct).ConfigureAwait(false));
        }
    }
}
