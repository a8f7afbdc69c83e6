/*
 * Sends a set of UDP payloads from every active Ethernet and Wi-Fi IPv4 address at once and
 * gathers the datagrams sent back. Each address gets its own UdpClient, which is bound to that
 * address and the listen port, has broadcast enabled, sends every payload and then receives until
 * the timeout or cancellation. The per-interface lists are concatenated in interface order. A
 * SemaphoreSlim allows one send-and-collect run per instance at a time, and a second concurrent
 * call fails at once instead of waiting. The payload sequence must be re-enumerable because each
 * interface enumerates it separately.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using Dratavo.Connect.Common.Logging;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Transport;

public class UdpMulticaster(string name, string multicastAddress, int multicastPort, int? listenPort = null)
{
    private readonly SemaphoreSlim syncObj = new(1, 1);
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);

    public string Name { get; } = name;
    public string MulticastAddress { get; } = multicastAddress;
    public int MulticastPort { get; } = multicastPort;
    /// <summary>
    /// IPAddress.Parse runs at construction, so an invalid address string throws from the
    /// constructor.
    /// </summary>
    public IPEndPoint MulticastEndpoint { get; } = new(IPAddress.Parse(multicastAddress), multicastPort);
    /// <summary>
    /// This is never null once constructed, because it falls back to multicastPort. The "??
    /// MulticastPort" in SendMulticastAsync is only a fallback.
    /// </summary>
    public int? ListenPort { get; } = listenPort ?? multicastPort;
    /// <summary>
    /// The hook is called on each new client after binding and before any payload is sent, so it
    /// can adjust socket options.
    /// </summary>
    public Action<UdpClient>? OnConfigureClient { get; set; }

    public async Task<List<UdpReceiveResult>> SendMulticastAsync(int timeoutSeconds, IAsyncEnumerable<byte[]> sendBuffers, CancellationToken cancellationToken = default)
    {
        // A zero timeout makes WaitAsync return false at once if a run is already active, which
        // turns overlap into an InvalidOperationException.
        if (!await syncObj.WaitAsync(0, cancellationToken))
        {
            Log.Info($"{Name} Multicast task is already in progress");
            throw new InvalidOperationException($"{Name} Multicast task is already in progress");
        }

        try
        {
            var tasks = GetAdapterIpv4s()
                .Select(x => new IPEndPoint(x, ListenPort ?? MulticastPort))
                .Select(ep => SendMulticastInternalAsync(ep, timeoutSeconds, sendBuffers, cancellationToken))
                .ToList();

            // Each internal task catches its own exceptions and returns a list, so reading Result
            // afterwards does not block or rethrow a task's failure.
            await Task.WhenAll(tasks);
            return tasks.SelectMany(x => x.Result).ToList();
        }
        finally
        {
            syncObj.Release();
        }
    }

    private async Task<List<UdpReceiveResult>> SendMulticastInternalAsync(IPEndPoint interfaceEp, int timeoutSeconds, IAsyncEnumerable<byte[]> sendBuffers, CancellationToken cancellationToken)
    {
        try
        {
            // Cancellation requested before binding returns an empty list without opening a
            // socket.
            if (cancellationToken.IsCancellationRequested)
            {
                Log.Debug($"{Name} Multicast task was cancelled before receiving any responses");
                return []; // No discovered devices, Hands off
            }

            // The socket binds to the interface address and the listen port, so replies sent to
            // that port on this address arrive on this client.
            using var client = new UdpClient(interfaceEp)
            {
                EnableBroadcast = true
            };

            OnConfigureClient?.Invoke(client);
            Log.Debug($"{Name} Udp Multicast task is sending from interface ep {interfaceEp} to {MulticastEndpoint}");
            // All payloads go out before listening starts. Replies that arrive in between stay
            // queued on the bound socket and are read by ReceiveAsync later.
            await foreach (var x in sendBuffers)
            {
                await client.SendAsync(x, MulticastEndpoint, cancellationToken).ConfigureAwait(false);
            }

            Log.Debug($"{Name} Udp Multicast task is listening on {interfaceEp}");

            return await WaitForResponsesAsync(timeoutSeconds, client, cancellationToken).ConfigureAwait(false);
        }
        catch (OperationCanceledException) // Expected, Hands off
        {
            // Cancellation during binding or sending gives an empty list, because no responses
            // have been gathered yet.
            Log.Debug($"{Name} Udp Multicast task is being cancelled");
        }
        catch (Exception ex)
        {
            // Other failures, such as the listen port already being taken on this address, are
            // logged, and this interface contributes nothing.
            Log.Warn($"Exception occurred when waiting for {Name} multicast responses", ex);
        }

        return [];
    }

    private async Task<List<UdpReceiveResult>> WaitForResponsesAsync(int timeout, UdpClient client, CancellationToken cancellationToken)
    {
        var responses = new List<UdpReceiveResult>();
        // The timeout is in seconds and counts from the start of listening, after the sends, not
        // from the start of the call. For example, 5 gives five seconds per interface after its
        // payloads go out.
        using var timeoutCts = new CancellationTokenSource(TimeSpan.FromSeconds(timeout));
        using var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCts.Token);
        try
        {
            // The loop normally ends through the OperationCanceledException from ReceiveAsync.
            // Responses gathered up to that point are returned even when the caller cancelled.
            while (!cts.IsCancellationRequested)
            {
                var responseBuffer = await client.ReceiveAsync(cts.Token).ConfigureAwait(false);
                Log.Debug($"Received {Name} multicast response from {responseBuffer.RemoteEndPoint}");
                responses.Add(responseBuffer);
            }
        }
        catch (OperationCanceledException) // Ignore, this will happen whenever the operation times out or is cancelled
        {
            Log.Debug($"Timeout reached or cancellation requested, stopping {Name} multicast response listener on {client.Client.LocalEndPoint}");
        }

        return responses;
    }

    private IEnumerable<IPAddress> GetAdapterIpv4s()
    {
        // Loopback and other adapter types are left out, and only IPv4 unicast addresses are used.
        // Distinct prevents binding twice to one address that is reported by more than one
        // adapter.
        return NetworkInterface.GetAllNetworkInterfaces()
            .Where(x => x.OperationalStatus == OperationalStatus.Up)
            .Where(x => x.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Wireless80211)
            .Select(x => x.GetIPProperties())
            .SelectMany(x => x.UnicastAddresses)
            .Where(x => x.Address.AddressFamily == AddressFamily.InterNetwork)
            .Select(x => x.Address)
            .Distinct();
    }
}
