using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Messaging;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Utilities.SnmpDiscoverer;

public class SnmpAgentInfo
{
    public string? IpAddress { get; set; }
    public string? Description { get; set; }
    public string? PublicCommunityString { get; set; }
    public IList<string> PotentialPrivateCommunityStrings { get; set; } = null!;
    public IList<Variable>? Variables { get; set; }
}

public class SnmpDiscoverer
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);
    public delegate Task OnSnmpAgentFoundTask(SnmpAgentInfo agentInfo, CancellationToken ct = default);

    public OnSnmpAgentFoundTask? OnAgentFound;

    /// <summary>
    /// Sends a multicast search for SNMP V2 agents on a given networkAddress/broadcastAddress, and waits for responses for up to the timeout
    /// </summary>
    public async Task<bool> MulticastSearchForSnmpV2AgentsUntilTimeoutAsync(
        IList<string> publicCommunityStrings,
        IList<string>? privateCommunityStrings,
        IPAddress networkAddress,
        IPAddress broadcastAddress,
        IList<Variable> variables,
        int maxAddressesForDiscovery = 254,
        CancellationToken cancellationToken = default,
        int port = 161,
        int timeout = 30000
    )
    {
        try
        {
            // Ensure that communityStrings and potentialPrivateCommunityStrings are valid and match up if provided.
            if (!VerifyPublicAndPrivateStringCounts(publicCommunityStrings, privateCommunityStrings))
            {
                return false;
            }

            ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp = new();

            // Create list to store the unicast discovery tasks
            List<Task> unicastDiscoveryTasksPerAddress = new();

            // Create mapping of public to private community strings
            var communityStrMapping = MapPublicCommunityStringsToPrivateCommunityStrings(publicCommunityStrings, privateCommunityStrings);

            // Send multicast message on subnet, limit number of addresses to try
            Log.Info($"Searching searching for SNMP V2 agents on subnet via multicast, port {port}, network address: {networkAddress}, " +
                     $"broadcast address: {broadcastAddress}, max addresses for discovery: {maxAddressesForDiscovery}, " +
                     $"number of public community strings: {publicCommunityStrings.Count}, timeout: {timeout}ms");

            // Addresses come in the order the helper enumerates them, and Take caps how many are
            // probed regardless of the subnet size.
            foreach (IPAddress address in NetworkHelper.GetAllAddressesOnSubnet(networkAddress, broadcastAddress).Take(maxAddressesForDiscovery))
            {
                // Check for cancellation
                if (cancellationToken.IsCancellationRequested)
                {
                    break;
                }

                // Run unicast discovery tasks for each address using different public/private community strings
                foreach (var (publicCommunityString, potentialPrivateCommunityStrs) in communityStrMapping)
                {
                    // Check for cancellation
                    if (cancellationToken.IsCancellationRequested)
                    {
                        // This break only leaves the inner loop. The outer loop then sees the same
                        // cancellation and stops queuing further addresses, while tasks already
                        // queued are still awaited.
                        break;
                    }

                    // One task is queued per address and community string pair, so 254 addresses
                    // with 3 strings start 762 concurrent GET requests. They run on the thread
                    // pool, each with its own timeout.
                    unicastDiscoveryTasksPerAddress.Add(Task.Run(async () =>
                    {
                        await RunUnicastDiscoveryAsync(
                            address,
                            port,
                            publicCommunityString,
                            potentialPrivateCommunityStrs,
                            variables,
                            timeout,
                            cancellationToken,
                            snmpDevicesOnSubnetByIp
                        ).ConfigureAwait(false);
                    }));
                }
            }

            // Wait for all unicast discovery tasks to complete
            await Task.WhenAll(unicastDiscoveryTasksPerAddress).ConfigureAwait(false);

            Log.Info($"Finished searching for SNMP V2 agents on subnet via multicast, port {port}, network address: {networkAddress}, " +
                     $"broadcast address: {broadcastAddress}, max addresses for discovery: {maxAddressesForDiscovery}; " +
                     $"number of agents found: {snmpDevicesOnSubnetByIp.Values.Count}");

            return true;
        }
        catch (Exception e)
        {
            Log.Error("Exception when discovering SNMP V2 agents on the network", e);
        }

        return false;
    }

    /// <summary>
    /// Sends a broadcast search for SNMP V2 agents, and waits for responses for up to the timeout
    /// </summary>
    public async Task<bool> BroadcastSearchForSnmpV2AgentsUntilTimeoutAsync(
        IList<string> publicCommunityStrings,
        IList<string>? privateCommunityStrings,
        CancellationToken cancellationToken = default,
        string broadcastAddress = "255.255.255.255",
        int port = 161,
        int timeout = 30000
    )
    {
        CancellationTokenSource? mainCts = null;
        CancellationTokenSource? timeoutCts = null;

        try
        {
            // Ensure that communityStrings and potentialPrivateCommunityStrings are valid and match up if provided.
            if (!VerifyPublicAndPrivateStringCounts(publicCommunityStrings, privateCommunityStrings))
            {
                return false;
            }

            ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp = new();
            List<Task> broadcastDiscoveryTasksPerCommunityStr = new();

            // Create mapping of public to private community strings
            var communityStrMapping = MapPublicCommunityStringsToPrivateCommunityStrings(publicCommunityStrings, privateCommunityStrings);

            // Send broadcast message on subnet for each public community string
            Log.Info($"Searching for SNMP V2 agents on broadcast address {broadcastAddress}, port {port}, " +
                     $"number of public community strings: {publicCommunityStrings.Count}, timeout: {timeout}ms");

            // Parse throws on a malformed address, and the outer catch turns that into a false
            // return.
            IPEndPoint broadcastEndpoint = new(IPAddress.Parse(broadcastAddress), port);

            // Create a timeout cancellation token source based on the default/requested timeout
            timeoutCts = new CancellationTokenSource(timeout);
            // The constructor has already scheduled cancellation after the same number of
            // milliseconds, so this call only restarts that same deadline from now.
            timeoutCts.CancelAfter(timeout);

            // Create a linked cancellation token source based on this method's token and the timeout token
            mainCts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

            CancellationToken mainCt = mainCts.Token;

            try
            {
                foreach (var (publicCommunityString, potentialPrivateCommunityStrs) in communityStrMapping)
                {
                    Discoverer discoverer = new();
                    // The lambda captures this iteration's public string and private list, so
                    // every agent reported by this discoverer is tagged with the community string
                    // that was used to query it.
                    discoverer.AgentFound += (sender, args) => OnSnmpAgentFoundInternal(
                        sender,
                        args,
                        snmpDevicesOnSubnetByIp,
                        publicCommunityString,
                        potentialPrivateCommunityStrs,
                        mainCt);
                    broadcastDiscoveryTasksPerCommunityStr.Add(discoverer.DiscoverAsync(VersionCode.V2, broadcastEndpoint, new OctetString(publicCommunityString), mainCt));
                }

                // Wait for all discovery tasks to complete
                await Task.WhenAll(broadcastDiscoveryTasksPerCommunityStr).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
            }

            Log.Info($"Finished searching for SNMP V2 agents on broadcast address {broadcastAddress}, port {port}; " +
                     $"number of agents found: {snmpDevicesOnSubnetByIp.Values.Count}");

            return true;
        }
        catch (Exception e)
        {
            Log.Error("Exception when discovering SNMP V2 agents on the network", e);
        }
        finally
        {
            // Clean up CancellationToken objects
            timeoutCts?.Dispose();
            mainCts?.Dispose();
        }

        return false;
    }

    private async Task RunUnicastDiscoveryAsync(
        IPAddress address,
        int port,
        string publicCommunityString,
        IList<string> potentialPrivateCommunityStrs,
        IList<Variable> variables,
        int timeout,
        CancellationToken cancellationToken,
        ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp
    )
    {
        // Check for cancellation
        if (cancellationToken.IsCancellationRequested)
        {
            return;
        }

        // Create a timeout cancellation token source based on the default/requested timeout
        CancellationTokenSource timeoutCts = new(timeout);
        // The constructor has already scheduled cancellation after the same number of
        // milliseconds, so this call only restarts that same deadline from now.
        timeoutCts.CancelAfter(timeout);

        // Create a linked cancellation token source based on this method's token and the timeout token
        CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(timeoutCts.Token, cancellationToken);

        CancellationToken ct = cts.Token;

        try
        {
            IPEndPoint endpoint = new(address, port);
            IList<Variable> responseVariables = await Messenger.GetAsync(
                VersionCode.V2,
                endpoint,
                new OctetString(publicCommunityString),
                variables,
                ct
            ).ConfigureAwait(false);

            Log.Debug($"SNMP V2 agent found at {endpoint}");

            string ipAddress = address.ToString();

            // Response variables need to match the number of the provided variables to be considered valid
            responseVariables = responseVariables.Where(r => r.Data.TypeCode != SnmpType.NoSuchObject && r.Data.TypeCode != SnmpType.NoSuchInstance).ToList();
            // An empty variables list always passes this check.
            if (responseVariables.Count != variables.Count)
            {
                Log.Debug($"SNMP V2 agent with IP {ipAddress} did not respond with all variables being searched for " +
                          $"(expected: {variables.Count}, received: {responseVariables.Count}), skipping");
                return;
            }

            SnmpAgentInfo agentInfo = new()
            {
                IpAddress = ipAddress,
                PublicCommunityString = publicCommunityString,
                PotentialPrivateCommunityStrings = potentialPrivateCommunityStrs,
                Variables = responseVariables
            };
            ExecuteOnAgentFoundForNewAgent(snmpDevicesOnSubnetByIp, agentInfo, ct);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            switch (e)
            {
                case SocketException { SocketErrorCode: SocketError.ConnectionReset }:
                    // This exception is expected, eat it
                    break;
                default:
                    // Any other failure propagates, faults this task, and makes Task.WhenAll in
                    // the caller throw. The outer catch then logs it and the whole search returns
                    // false.
                    throw;
            }
        }
        finally
        {
            // Clean up CancellationToken objects
            timeoutCts.Dispose();
            cts.Dispose();
        }
    }

    private void OnSnmpAgentFoundInternal(
        object sender,
        AgentFoundEventArgs e,
        ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp,
        string publicCommunity,
        IList<string> privateCommunityStrs,
        CancellationToken ct
    )
    {
        // Check for cancellation
        if (ct.IsCancellationRequested)
        {
            return;
        }

        Log.Debug($"SNMP V2 agent found at {e.Agent}");

        string ipAddress = e.Agent.Address.ToString();

        SnmpAgentInfo agentInfo = new()
        {
            IpAddress = ipAddress,
            PublicCommunityString = publicCommunity,
            PotentialPrivateCommunityStrings = privateCommunityStrs,
            Description = e.Variable?.Data.ToString()
        };
        ExecuteOnAgentFoundForNewAgent(snmpDevicesOnSubnetByIp, agentInfo, ct);
    }

    private static bool VerifyPublicAndPrivateStringCounts(IList<string> publicCommunityStrings, IList<string>? privateCommunityStrings)
    {
        // An empty public list would start no queries at all, so it is rejected up front instead
        // of being reported as a successful search that found nothing.
        if (publicCommunityStrings is null || publicCommunityStrings.Count == 0)
        {
            Log.Error("No public community strings were provided for the search");
            return false;
        }

        // Private community strings are optional, but if provided, the count must match the public community strings
        if (privateCommunityStrings is not null && publicCommunityStrings.Count != privateCommunityStrings.Count)
        {
            Log.Error($"Number of private community strings does not match the number of public community strings (public: {publicCommunityStrings.Count}, " +
                      $"private: {privateCommunityStrings.Count})");
            return false;
        }

        return true;
    }

    /// <summary>
    /// Maps public community strings to all relevant potential private community strings
    /// </summary>
    private static Dictionary<string, List<string>> MapPublicCommunityStringsToPrivateCommunityStrings(
        IList<string> publicCommunityStrings,
        IList<string>? privateCommunityStrings
    )
    {
        // If private community strings are not provided, just return the public strings with no potential private strings
        if (privateCommunityStrings is null)
        {
            // ToDictionary throws on a duplicate public string here, and the outer catch then
            // turns that into a false return.
            return publicCommunityStrings.ToDictionary(publicStr => publicStr, _ => new List<string>());
        }

        // Group by duplicate public strings to combine the potential private strings
        return publicCommunityStrings
            .Zip(privateCommunityStrings)
            .GroupBy(x => x.First) // The public string in the zipped tuple pair
            .ToDictionary(g => g.Key, g => g.Select(x => x.Second).Distinct().ToList());
    }

    private void ExecuteOnAgentFoundForNewAgent(ConcurrentDictionary<string, SnmpAgentInfo> snmpDevicesOnSubnetByIp, SnmpAgentInfo agentInfo, CancellationToken ct)
    {
        // Return if the agent has already been added (means the agent responded to both multicast and unicast)
        // Also check if the agent IP address was not already found by a separate multicast discovery for a different community string (i.e. there are multiple valid community strings and the agent uses different ones between its interfaces)
        if (!snmpDevicesOnSubnetByIp.TryAdd(agentInfo.IpAddress!, agentInfo))
        {
            Log.Debug($"SNMP V2 agent with IP {agentInfo.IpAddress} was already found in the current network search, skipping");
            return;
        }

        if (OnAgentFound is not null)
        {
            // The callback is started without being awaited, so a slow or failing handler never
            // delays discovery or the final count. Its exceptions are not observed here, and it
            // may still be running after the search method has returned.
            _ = Task.Run(async () => await OnAgentFound(agentInfo, ct).ConfigureAwait(false));
        }
    }
}
