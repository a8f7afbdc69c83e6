/*
 * Fixed-layout V1 scan message: a mode byte, then fixed-size byte fields and little-endian
 * integers. Serialize writes the fields and Deserialize reads them back in exactly the same order.
 * CreateRequest fills only the packet id and the request mode, leaving every other field zero.
 * With the default array sizes a serialized message is 262 bytes: 1 mode byte plus a 261-byte
 * body.
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public class SunapiScanMessageV1 : ISunapiScanMessage
{
    /// <summary>
    /// Packet id - always 18 bytes
    /// </summary>
    public byte[] PacketId { get; set; } = new byte[18];

    /// <summary>
    /// Mac address - always 18 bytes
    /// </summary>
    public byte[] Mac { get; set; } = new byte[18];

    /// <summary>
    /// Ip address - always 16 bytes
    /// </summary>
    public byte[] Ip { get; set; } = new byte[16];

    /// <summary>
    /// Mask subnet - always 16 bytes
    /// </summary>
    public byte[] SubnetMask { get; set; } = new byte[16];

    /// <summary>
    /// Gateway address - always 16 bytes
    /// </summary>
    public byte[] Gateway { get; set; } = new byte[16];

    /// <summary>
    /// Password - always 20 bytes
    /// </summary>
    public byte[] Password { get; set; } = new byte[20];

    /// <summary>
    /// Device name - always 10 bytes
    /// </summary>
    public byte[] DeviceName { get; set; } = new byte[10];

    /// <summary>
    /// Ddns settings - always 39 bytes
    /// </summary>
    public byte[] Ddns { get; set; } = new byte[39];

    /// <summary>
    /// Reserved2 - always 90 bytes
    /// </summary>
    public byte[] Reserved2 { get; set; } = new byte[90];

    /// <summary>
    /// Message mode
    /// </summary>
    public SunapiMessageMode Mode { get; set; }

    public ushort Port { get; set; }

    /// <summary>
    /// Status upnp
    /// </summary>
    public ushort StatusUpnp { get; set; }

    public ushort HttpPort { get; set; }

    public ushort DevicePort { get; set; }

    public ushort TcpPort { get; set; }

    public ushort UdpPort { get; set; }

    public ushort UploadPort { get; set; }

    public ushort MulticastPort { get; set; }

    public byte NetworkMode { get; set; }

    public byte Reserved1 { get; set; }

    /// <summary>
    /// Create sunapi request message with V1
    /// </summary>
    public static SunapiScanMessageV1 CreateRequest(byte[] packetId)
    {
        var message = new SunapiScanMessageV1
        {
            PacketId = packetId,
            Mode = SunapiMessageMode.DEF_REQ_SCAN
        };

        return message;
    }

    /// <summary>
    /// Byte arrays are written at whatever length they hold. Replacing one with an array of another
    /// size shifts every later field and breaks the layout Deserialize expects.
    /// </summary>
    public byte[] Serialize()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        writer.Write((byte)this.Mode);
        writer.Write(this.PacketId);
        writer.Write(this.Mac);
        writer.Write(this.Ip);
        writer.Write(this.SubnetMask);
        writer.Write(this.Gateway);
        writer.Write(this.Password);
        // On the wire, Port and StatusUpnp sit between Password and DeviceName, and NetworkMode
        // and Reserved1 come before Ddns, unlike the property order. This order must match
        // Deserialize.
        writer.Write(this.Port);
        writer.Write(this.StatusUpnp);
        writer.Write(this.DeviceName);
        writer.Write(this.HttpPort);
        writer.Write(this.DevicePort);
        writer.Write(this.TcpPort);
        writer.Write(this.UdpPort);
        writer.Write(this.UploadPort);
        writer.Write(this.MulticastPort);
        writer.Write(this.NetworkMode);
        writer.Write(this.Reserved1);
        writer.Write(this.Ddns);
        writer.Write(this.Reserved2);

        return stream.ToArray();
    }

    /// <summary>
    /// The caller has already consumed the mode byte and used it to choose V1 or V2, so the reader
    /// must stand at the packet id.
    /// </summary>
    public static SunapiScanMessageV1 Deserialize(SunapiMessageMode mode, BinaryReader reader)
    {
        // A complete body is 18+18+16+16+16+20, then 2+2, 10, six ports at 2 each, 1+1, and 39+90,
        // which adds up to 261 bytes. On truncated data ReadBytes returns shorter arrays, while
        // the integer reads throw EndOfStreamException.
        var result = new SunapiScanMessageV1
        {
            Mode = mode,
            PacketId = reader.ReadBytes(18),
            Mac = reader.ReadBytes(18),
            Ip = reader.ReadBytes(16),
            SubnetMask = reader.ReadBytes(16),
            Gateway = reader.ReadBytes(16),
            Password = reader.ReadBytes(20),
            Port = reader.ReadUInt16(),
            StatusUpnp = reader.ReadUInt16(),
            DeviceName = reader.ReadBytes(10),
            HttpPort = reader.ReadUInt16(),
            DevicePort = reader.ReadUInt16(),
            TcpPort = reader.ReadUInt16(),
            UdpPort = reader.ReadUInt16(),
            UploadPort = reader.ReadUInt16(),
            MulticastPort = reader.ReadUInt16(),
            NetworkMode = reader.ReadByte(),
            Reserved1 = reader.ReadByte(),
            Ddns = reader.ReadBytes(39),
            Reserved2 = reader.ReadBytes(90)
        };

        return result;
    }
}
