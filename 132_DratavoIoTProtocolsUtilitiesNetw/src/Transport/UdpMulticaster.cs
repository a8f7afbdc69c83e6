/*
 * Sends multicast probes from every IPv4 address of each up Ethernet or Wi-Fi adapter and gathers
 * the UDP replies. SendMulticastAsync admits one call at a time through a one-slot semaphore and
 * builds one endpoint per adapter address on the listen port. It then runs
 * SendMulticastInternalAsync for all of them in parallel and merges their lists. Each of those
 * binds its own UdpClient, lets OnConfigureClient adjust it, sends every buffer to the group, then
 * uses WaitForResponsesAsync to collect datagrams until the timeout or cancellation. One adapter's
 * failure is logged and gives an empty list, so the other adapters still return their replies.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;

using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Transport;

public class UdpMulticaster
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly SemaphoreSlim syncObj = new(1, 1);

    public UdpMulticaster(string name, string multicastAddress, int multicastPort, int? listenPort = null)
    {
        Name = name;
        MulticastAddress = multicastAddress;
        MulticastPort = multicastPort;
        var multicastIp = IPAddress.Parse(multicastAddress);
        MulticastEndpoint = new IPEndPoint(multicastIp, multicastPort);
        // With no listen port given, replies are awaited on the multicast port itself, so
        // ListenPort is never null once constructed.
        ListenPort = listenPort ?? multicastPort;
    }

    public string Name { get; }

    public string MulticastAddress { get; }

    public int MulticastPort { get; }

    public IPEndPoint MulticastEndpoint { get; }

    public int? ListenPort { get; }

    public Action<UdpClient>? OnConfigureClient { get; set; }

    /// <summary>
    /// Send multicast probe
    /// </summary>
    /// <param name="timeoutSeconds">Response wait timeout</param>
    /// <param name="sendBuffers">Buffers to send over multicast</param>
    /// <param name="cancellationToken">Cancellation token</param>
    /// <returns>UDP responses</returns>
    public async Task<List<UdpReceiveResult>> SendMulticastAsync(
        int timeoutSeconds,
        IAsyncEnumerable<byte[]> sendBuffers,
        CancellationToken cancellationToken = default)
    {
        // A zero wait returns false at once if another call holds the slot, so an overlapping call
        // throws instead of queuing; only a call that gets the slot reaches the finally that
        // releases it.
        if (!await this.syncObj.WaitAsync(0, cancellationToken))
        {
            Log.Info($"{this.Name} Multicast task is already in progress");
            throw new InvalidOperationException($"{this.Name} Multicast task is already in progress");
        }

        try
        {
            var adapterEndpoints = this
                .GetAdapterIpv4s()
                .Select((ip) => new IPEndPoint(ip, this.ListenPort ?? this.MulticastPort));

            var tasks = adapterEndpoints
                .Select((ep) => this.SendMulticastInternalAsync(ep, timeoutSeconds, sendBuffers, cancellationToken))
                .ToList();

            // The per-adapter tasks catch their own exceptions and return lists, so reading Result
            // here does not block or rethrow; for example, two adapters with three replies each
            // give six results.
            await Task.WhenAll(tasks);
            return tasks
                .SelectMany((x) => x.Result)
                .ToList();
        }
        finally
        {
            this.syncObj.Release();
        }
    }

    private async Task<List<UdpReceiveResult>> SendMulticastInternalAsync(
        IPEndPoint interfaceEp,
        int timeoutSeconds,
        IAsyncEnumerable<byte[]> sendBuffers,
        CancellationToken cancellationToken)
    {
        try
        {
            // A token that is already cancelled skips binding and sending entirely.
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Debug($"{this.Name} Multicast task was cancelled before receiving any responses");
                return [];
            }

            // Binding to the adapter's address and the listen port makes probes leave from that
            // interface and replies arrive on this socket.
            using var client = new UdpClient(interfaceEp);
            client.EnableBroadcast = true;
            // The hook runs after EnableBroadcast and before any send, so it can override socket
            // options for every probe.
            this.OnConfigureClient?.Invoke(client);

            Log.Debug($"{this.Name} Udp Multicast task is sending from interface ep {interfaceEp} to {this.MulticastEndpoint}");
            // The whole sequence is sent before listening starts, so only replies that arrive
            // after the last send are collected.
            await foreach (var sendBuffer in sendBuffers)
            {
                await client
                    .SendAsync(sendBuffer, this.MulticastEndpoint, cancellationToken)
                    .ConfigureAwait(false);
            }

            Log.Debug($"{this.Name} Udp Multicast task is listening on {interfaceEp}");
            return await this
                .WaitForResponsesAsync(timeoutSeconds, client, cancellationToken)
                .ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            Log.Debug($"{this.Name} Udp Multicast task is being cancelled");
        }
        catch (Exception ex)
        {
            Log.Warn($"Exception occurred when waiting for {this.Name} multicast responses", ex);
        }

        return [];
    }

    /// <summary>
    /// Wait for reply until timeout is reached
    /// </summary>
    /// <param name="timeout">Timeout in seconds</param>
    private async Task<List<UdpReceiveResult>> WaitForResponsesAsync(
        int timeout,
        UdpClient client,
        CancellationToken cancellationToken)
    {
        var responses = new List<UdpReceiveResult>();
        // The linked source ends the loop on either the caller's token or the timeout; with a
        // timeout of 5 the listener stops about five seconds after sending finishes.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
        try
        {
            while (!cts.IsCancellationRequested)
            {
                var response = await client
                    .ReceiveAsync(cts.Token)
                    .ConfigureAwait(false);

                Log.Debug($"Received {this.Name} multicast response from {response.RemoteEndPoint}");

                responses.Add(response);
            }
        }
        catch (OperationCanceledException)
        {
            // ReceiveAsync reports the timeout as a cancellation, so this is the normal exit and
            // the replies gathered so far are returned.
            Log.Debug($"Timeout reached or cancellation requested, stopping {this.Name} multicast response listener on {client.Client.LocalEndPoint}");
        }

        return responses;
    }

    /// <summary>
    /// Get IPv4 addresses of up ethernet or wireless adapters
    /// </summary>
    private IEnumerable<IPAddress> GetAdapterIpv4s()
    {
        // Only adapters that are up and of Ethernet or Wi-Fi type count, and only their IPv4
        // unicast addresses are kept; Distinct keeps one socket per address.
        return NetworkInterface
            .GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up)
            .Where((x) => x.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
            .Select(x => x.GetIPProperties())
            .SelectMany(x => x.UnicastAddresses)
            .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(x => x.Address)
            .Distinct(); // SelectMany may produce duplicate if several adapters exist in run mode
    }
}
