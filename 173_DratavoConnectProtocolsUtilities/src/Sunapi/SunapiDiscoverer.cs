using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi.Models;
using Dratavo.Connect.Protocols.Utilities.NetworkLocator.Transport;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi;

public class SunapiDiscoverer
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType);
    private const string MulticastAddress = "255.255.255.255";
    public const int RequestPort = 7701;
    public const int ListenPort = 7711;

    public static async Task<List<DiscoveryDevice>> DiscoverAsync(int timeout, CancellationToken cancellationToken = default)
    {
        var udpMulticaster = new UdpMulticaster("SUNAPI", MulticastAddress, RequestPort, ListenPort);

        // A fresh random id is made on each call, and both request formats carry this same id.
        var packetId = new byte[18];
        Random.Shared.NextBytes(packetId);

        // UdpMulticaster enumerates this sequence once per network interface. Each enumeration
        // builds and serializes both requests again from the same packetId.
        var sendBuffers = CreateMulticastPayloads(packetId);

        var udpResponses = await udpMulticaster.SendMulticastAsync(timeout, sendBuffers, cancellationToken);

        // DistinctBy keeps the first reply for each MAC, in collected order. A device that answers
        // both the v1 and v2 requests therefore shows up once, in whichever form came first.
        var result = ProcessResponses(udpResponses)
            .DistinctBy(x => x.MacAddress)
            .ToList();

        Log.Info($"Received {udpResponses.Count} SUNAPI probe match responses with {result.Count} unique devices");

        if (Log.IsDebugEnabled)
        {
            foreach (var x in result)
            {
                Log.Debug($"Discovered device: {x}");
            }
        }

        return result;
    }

    private static async IAsyncEnumerable<byte[]> CreateMulticastPayloads(byte[] packetId)
    {
        var v1 = SunapiScanMessageV1.CreateRequest(packetId);
        yield return v1.Serialize();
        var v2 = SunapiScanMessageV2.CreateRequest(packetId);
        yield return v2.Serialize();
    }

    private static IEnumerable<DiscoveryDevice> ProcessResponses(List<UdpReceiveResult> udpResponses)
    {
        foreach (var response in udpResponses)
        {
            // Empty buffers are skipped here because the ReadByte below sits outside the try block
            // and would throw on an empty stream, ending the whole enumeration.
            if (response.Buffer == null || response.Buffer.Length == 0)
            {
                continue;
            }

            using var memoryStream = new MemoryStream(response.Buffer);
            using var reader = new BinaryReader(memoryStream, Encoding.UTF8);

            var messageMode = (SunapiMessageMode)reader.ReadByte();

            DiscoveryDevice? result = null;
            {
                ISunapiScanMessage? message = null;
                // Parse errors are logged and that reply yields nothing, so one malformed datagram
                // does not stop processing of the rest.
                try
                {
                    switch (messageMode)
                    {
                        case SunapiMessageMode.DEF_RES_SCAN:
                            Log.Debug("Deserializing SUNAPI response v1");
                            message = SunapiScanMessageV1.Deserialize(messageMode, reader);
                            break;
                        case SunapiMessageMode.DEF_RES_SCAN_EXT:
                            Log.Debug("Deserializing SUNAPI response v2");
                            message = SunapiScanMessageV2.Deserialize(messageMode, reader);
                            break;
                        default:
                            Log.Debug($"Skipping unknown message mode {(byte)messageMode:x8}");
                            break;
                    }

                    if (message != null)
                    {
                        result = ConvertToDiscoveryDevice(message);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to read SUNAPI response message", ex);
                }
            }

            if (result != null)
            {
                // Address is null when ConvertToDiscoveryDevice could not parse the IP text, and
                // then the UDP sender's address is used instead.
                result.Address ??= response.RemoteEndPoint.Address;

                yield return result;
            }
        }
    }

    private static DiscoveryDevice ConvertToDiscoveryDevice(ISunapiScanMessage message)
    {
        // Trim('\0') strips NUL characters from both ends, so zero-padded byte fields become plain
        // text.
        var model = Encoding.UTF8.GetString(message.DeviceName)?.Trim('\0');
        // Colons are removed, so "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF". This normalized form
        // is the key used for de-duplication.
        var macAddress = Encoding.UTF8.GetString(message.Mac)?.Trim('\0')?.Replace(":", string.Empty);
        var ipAddress = Encoding.UTF8.GetString(message.Ip)?.Trim('\0');
        // On failure TryParse sets ipAddressParsed to null, which ProcessResponses later replaces
        // with the remote endpoint address.
        if(!IPAddress.TryParse(ipAddress, out var ipAddressParsed))
        {
            Log.Warn($"Fail to parse ip address from message: {ipAddress}, will use address of remote endpoint");
        }

        var result = new DiscoveryDevice
        {
            Address = ipAddressParsed,
            Model = model,
            Name = model,
            MacAddress = macAddress
        };

        if (message is SunapiScanMessageV2 v2)
        {
            // Only v2 replies set HttpsAvailable, and v1 replies leave it at its default.
            result.HttpsAvailable = v2.HttpMode == SunapiHttpMode.Https;
        }

        return result;
    }
}
