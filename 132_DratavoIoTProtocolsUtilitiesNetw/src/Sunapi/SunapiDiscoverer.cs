/*
 * Discovers SUNAPI devices by broadcasting a V1 and a V2 scan request that share one random packet
 * id, then turning each UDP reply into a DiscoveryDevice. Each reply is parsed according to its
 * leading mode byte, and unknown modes and unreadable packets are skipped. Devices are
 * de-duplicated by MAC address. When a reply's IP field cannot be parsed, the sender's address is
 * used instead.
 */
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Onvif.Models;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;
using Dratavo.IoT.Protocols.Utilities.NetworkLocator.Transport;

namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi;

/// <summary>
/// Sunapi protocol specific network discovery services
/// </summary>
public class SunapiDiscoverer
{
    /// <summary>
    /// The limited-broadcast address, so requests reach hosts on the local segment.
    /// </summary>
    private const string MulticastAddress = "255.255.255.255";
    private static ILogWrapper Log { get; } = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()?.DeclaringType);

    /// <summary>
    /// Request port
    /// </summary>
    public const int RequestPort = 7701;

    /// <summary>
    /// Listen port
    /// </summary>
    public const int ListenPort = 7711;

    /// <summary>
    /// Asynchornously discovery devices with specified timeout
    /// </summary>
    public static async Task<List<DiscoveryDevice>> DiscoverAsync(int timeout, CancellationToken cancellationToken = default)
    {
        var transport = new UdpMulticaster("SUNAPI", MulticastAddress, RequestPort, ListenPort);
        var packetId = new byte[18];
        // Random 18-byte id, sized to fit the PacketId field of both request versions.
        Random.Shared.NextBytes(packetId);

        var udpResponses = await transport.SendMulticastAsync(timeout, CreateMulticastPayloads(packetId), cancellationToken);
        // DistinctBy keeps the first device seen for each MAC. A device answering both the V1 and
        // the V2 request is therefore listed once, with the data of whichever reply comes first in
        // the list.
        var deviceList = ProcessResponses(udpResponses).DistinctBy(d => d.MacAddress).ToList();
        Log.Info($"Received {udpResponses.Count} SUNAPI probe match responses with {deviceList.Count} unique devices");

        if (Log.IsDebugEnabled)
        {
            foreach (var device in deviceList)
            {
                Log.Debug($"Discovered device: {device}");
            }
        }

        return deviceList;
    }

    /// <summary>
    /// Yields the V1 payload before the V2 payload. Nothing is awaited, so both are produced
    /// synchronously.
    /// </summary>
    private static async IAsyncEnumerable<byte[]> CreateMulticastPayloads(byte[] packetId)
    {
        var v1Message = SunapiScanMessageV1.CreateRequest(packetId);
        yield return v1Message.Serialize();

        var v2Message = SunapiScanMessageV2.CreateRequest(packetId);
        yield return v2Message.Serialize();
    }

    private static IEnumerable<DiscoveryDevice> ProcessResponses(List<UdpReceiveResult> udpResponses)
    {
        foreach (var udpResponse in udpResponses)
        {
            // ReadByte on an empty buffer would throw outside the try below, so empty replies are
            // skipped first.
            if (udpResponse.Buffer == null || udpResponse.Buffer.Length == 0)
            {
                continue;
            }

            using var memoryStream = new MemoryStream(udpResponse.Buffer);
            using var reader = new BinaryReader(memoryStream, Encoding.UTF8);
            var mode = (SunapiMessageMode)reader.ReadByte();
            DiscoveryDevice? discoveryDevice = null;
            ISunapiScanMessage? unpackedMessage = null;
            try
            {
                switch (mode)
                {
                    case SunapiMessageMode.DEF_RES_SCAN:
                        Log.Debug("Deserializing SUNAPI response v1");
                        unpackedMessage = SunapiScanMessageV1.Deserialize(mode, reader);
                        break;
                    case SunapiMessageMode.DEF_RES_SCAN_EXT:
                        Log.Debug("Deserializing SUNAPI response v2");
                        unpackedMessage = SunapiScanMessageV2.Deserialize(mode, reader);
                        break;
                    default:
                        // The byte is formatted to eight hex digits, so mode 0x05 would log as
                        // 00000005.
                        Log.Debug($"Skipping unknown message mode {(byte)mode:x8}");
                        continue;
                }

                if (unpackedMessage != null)
                {
                    discoveryDevice = ConvertToDiscoveryDevice(unpackedMessage);
                }
            }
            catch (Exception ex)
            {
                // A reply too short for its mode throws EndOfStreamException in Deserialize; it is
                // logged here and produces no device.
                Log.Error("Failed to read SUNAPI response message", ex);
            }

            if (discoveryDevice != null)
            {
                // Address is null only when the IP text failed to parse, and it then falls back to
                // the sender's address.
                discoveryDevice.Address ??= udpResponse.RemoteEndPoint.Address;
                yield return discoveryDevice;
            }
        }
    }

    private static DiscoveryDevice ConvertToDiscoveryDevice(ISunapiScanMessage message)
    {
        // Each field is a NUL-padded fixed array, so trimming NULs removes the padding. For the
        // MAC, removing colons also turns AA:BB:CC:DD:EE:FF into AABBCCDDEEFF.
        var model = Encoding.UTF8.GetString(message.DeviceName)?.Trim('\0');
        var macAddress = Encoding.UTF8.GetString(message.Mac)?.Trim('\0')?.Replace(":", string.Empty);
        var ipString = Encoding.UTF8.GetString(message.Ip)?.Trim('\0');
        IPAddress? address = null;
        if (!IPAddress.TryParse(ipString, out address))
        {
            Log.Warn($"Fail to parse ip address from message: {ipString}, will use address of remote endpoint");
        }

        var result = new DiscoveryDevice
        {
            Address = address,
            Model = model,
            Name = model,
            MacAddress = macAddress
        };

        // Only V2 replies carry an HTTP mode, so for V1 replies HttpsAvailable keeps its default.
        if (message is SunapiScanMessageV2 v2Message)
        {
            result.HttpsAvailable = v2Message.HttpMode is SunapiHttpMode.Https;
        }

        return result;
    }
}
