/*
 * Finds devices that answer a fixed UDP discovery probe and lists each one as "address:9100".
 * Targets come from the range string, or from the gateway's /24 when none is given. A probe is
 * sent to every target first, then replies are collected until the timeout or cancellation. Only
 * replies that begin with the expected three-byte prefix count.
 */
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.NetworkInventory;
using System.Net;
using System.Net.Sockets;
using System.Reflection;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator;

public class ZebraUdpScanner
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    private const int ZebraDiscoveryPort = 4201;
    /// <summary>
    /// Returned in each result string but never contacted here.
    /// </summary>
    private const int ZebraPrinterPort = 9100;

    private static readonly byte[] DiscoveryProbe =
    {
        0x2E, 0x2C, 0x3A, 0x01,
        0x00, 0x00, 0x00, 0x01,
        0xA4, 0xED,
        0x00, 0x00, 0x00
    };

    private static readonly byte[] ReplyMagic = { 0x3A, 0x2C, 0x2E };

    /// <summary>
    /// Payloads shorter than three bytes are rejected before the prefix is compared.
    /// </summary>
    private static bool IsZebraDiscoveryReply(ReadOnlySpan<byte> payload)
        => payload.Length >= 3 &&
           payload[0] == ReplyMagic[0] &&
           payload[1] == ReplyMagic[1] &&
           payload[2] == ReplyMagic[2];

    public static async Task<List<string>> DiscoverAsync(string inputRange, int timeoutMs, CancellationToken cancellationToken = default)
    {
        Log.Info($"Trying to find Zebra devices in range {inputRange}");

        var targets = BuildTargets(inputRange);
        // With no targets the method returns an empty list without opening a socket.
        if (targets.Count == 0)
        {
            return new();
        }

        // Repeated replies from the same device produce only one entry.
        var found = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        using var udp = new UdpClient(AddressFamily.InterNetwork);
        // Binds to an ephemeral port before sending, so replies come back to this socket.
        udp.Client.Bind(new IPEndPoint(IPAddress.Any, 0));
        // Windows reports a probed address's port-unreachable answer as a reset on this socket,
        // which would end listening early; SIO_UDP_CONNRESET turns that report off.
        if (OperatingSystem.IsWindows()) udp.Client.IOControl(unchecked((int)0x9800000C), new byte[4], null);

        foreach (var ip in targets)
        {
            // Cancellation during sending throws out of the method, unlike cancellation while
            // listening below.
            await udp.SendAsync(DiscoveryProbe, new IPEndPoint(ip, ZebraDiscoveryPort), cancellationToken);
        }

        using var quietCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The window starts after the last probe is sent and is not extended by replies. For
        // example, with 3000 ms listening stops 3 s after sending ends.
        quietCts.CancelAfter(timeoutMs);
        try
        {
            // The loop normally ends when ReceiveAsync throws on quietCts cancellation. The empty
            // catch absorbs that and any receive error, so the devices found so far are returned.
            while (!cancellationToken.IsCancellationRequested)
            {
                var dg = await udp.ReceiveAsync(quietCts.Token);
                if (IsZebraDiscoveryReply(dg.Buffer))
                {
                    found.Add($"{dg.RemoteEndPoint.Address}:{ZebraPrinterPort}");
                }
            }
        }
        catch
        {
        }
        Log.Info($"Found {found.Count} printers on range {inputRange}");
        return found.ToList();
    }

    /// <summary>
    /// Builds a set, so ranges that overlap add each address once, and addresses that are not IPv4
    /// are dropped.
    /// </summary>
    private static HashSet<IPAddress> BuildTargets(string inputRange)
    {
        var set = new HashSet<IPAddress>();
        if (!string.IsNullOrWhiteSpace(inputRange))
        {
            foreach (var range in inputRange.Split(
                         NetworkInventoryConstants.RangeDelimiters,
                         StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            {
                foreach (var ip in IpAddressUtilities.GetIpAddresses(range))
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                        set.Add(ip);
                }
            }
        }
        else
        {
            foreach (var ip in EnumerateGateway24())
                set.Add(ip);
        }

        return set;
    }


    private static IEnumerable<IPAddress> EnumerateGateway24()
    {
        var gateway = Locator.GetGatewayAddress();
        if (string.IsNullOrWhiteSpace(gateway)) yield break;

        var parts = gateway.Split('.');
        if (parts.Length != 4) yield break;

        var a = parts[0];
        var b = parts[1];
        var c = parts[2];
        for (int i = 1; i <= 254; i++)
        {
            if (IPAddress.TryParse($"{a}.{b}.{c}.{i}", out var ip))
            {
                yield return ip;
            }
        }
    }
}
