/*
 * Extended V2 scan message, laid out like V1 up to the password. It adds a support flag, a
 * one-byte UPnP status and a larger DDNS field, followed by alias, model name, version and HTTPS
 * fields. Serialize and Deserialize walk the fields in the same order, writing enums as single
 * bytes and integers little-endian. With default array sizes a message is 332 bytes: 1 mode byte
 * plus a 331-byte body.
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public class SunapiScanMessageV2 : ISunapiScanMessage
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
    /// Ddns settings - always 128 bytes
    /// </summary>
    public byte[] Ddns { get; set; } = new byte[128];

    /// <summary>
    /// Alias - always 32 bytes
    /// </summary>
    public byte[] Alias { get; set; } = new byte[32];

    /// <summary>
    /// New model name - always 32 bytes
    /// </summary>
    public byte[] NewModelName { get; set; } = new byte[32];

    public SunapiMessageMode Mode { get; set; }
    public byte IsOnlySupportSunapi { get; set; }
    public ushort Port { get; set; }
    /// <summary>
    /// UPnP status is one byte here against two in V1. Together with the extra IsOnlySupportSunapi
    /// byte, this keeps DeviceName at offset 109 in both versions.
    /// </summary>
    public byte StatusUpnp { get; set; }
    public ushort HttpPort { get; set; }
    public ushort DevicePort { get; set; }
    public ushort TcpPort { get; set; }
    public ushort UdpPort { get; set; }
    public ushort UploadPort { get; set; }
    public ushort MulticastPort { get; set; }
    public byte NetworkMode { get; set; }
    /// <summary>
    /// These enum-typed fields travel as one byte each. Deserialize casts the raw byte without
    /// checking that it is a defined value.
    /// </summary>
    public SunapiModelType ModelType { get; set; }
    public ushort Version { get; set; }
    public SunapiHttpMode HttpMode { get; set; }
    public ushort HttpsPort { get; set; }
    public SunapiSupportedProtocol SupportedProtocol { get; set; }
    public byte PasswordStatus { get; set; }

    /// <summary>
    /// Create sunapi request message with V2
    /// </summary>
    public static SunapiScanMessageV2 CreateRequest(byte[] packetId)
    {
        // Uses the extended request mode, and every other field stays at its zero default.
        var message = new SunapiScanMessageV2
        {
            PacketId = packetId,
            Mode = SunapiMessageMode.DEF_REQ_SCAN_EXT
        };

        return message;
    }

    /// <summary>
    /// As in V1, arrays are written at their current length, so an array of another size moves
    /// every later field.
    /// </summary>
    public byte[] Serialize()
    {
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);

        writer.Write((byte)Mode);
        writer.Write(PacketId);
        writer.Write(Mac);
        writer.Write(Ip);
        writer.Write(SubnetMask);
        writer.Write(Gateway);
        writer.Write(Password);
        writer.Write(IsOnlySupportSunapi);
        writer.Write(Port);
        writer.Write(StatusUpnp);
        writer.Write(DeviceName);
        writer.Write(HttpPort);
        writer.Write(DevicePort);
        writer.Write(TcpPort);
        writer.Write(UdpPort);
        writer.Write(UploadPort);
        writer.Write(MulticastPort);
        writer.Write(NetworkMode);
        // Ddns follows NetworkMode directly, because V2 has no Reserved1 byte.
        writer.Write(Ddns);
        writer.Write(Alias);
        writer.Write(NewModelName);
        // Each enum is narrowed to one byte, and Version and HttpsPort are two-byte little-endian
        // values, matching the reads in Deserialize.
        writer.Write((byte)ModelType);
        writer.Write(Version);
        writer.Write((byte)HttpMode);
        writer.Write(HttpsPort);
        writer.Write((byte)SupportedProtocol);
        writer.Write(PasswordStatus);

        return stream.ToArray();
    }

    /// <summary>
    /// The caller has already read the mode byte and passes it in, so reading starts at the packet
    /// id.
    /// </summary>
    public static SunapiScanMessageV2 Deserialize(SunapiMessageMode mode, BinaryReader reader)
    {
        // A complete packet leaves 331 bytes after the mode, and all of them are consumed here. On
        // truncated data ReadBytes returns short arrays, but the integer reads throw
        // EndOfStreamException.
        var result = new SunapiScanMessageV2
        {
            Mode = mode,
            PacketId = reader.ReadBytes(18),
            Mac = reader.ReadBytes(18),
            Ip = reader.ReadBytes(16),
            SubnetMask = reader.ReadBytes(16),
            Gateway = reader.ReadBytes(16),
            Password = reader.ReadBytes(20),
            IsOnlySupportSunapi = reader.ReadByte(),
            Port = reader.ReadUInt16(),
            StatusUpnp = reader.ReadByte(),
            DeviceName = reader.ReadBytes(10),
            HttpPort = reader.ReadUInt16(),
            DevicePort = reader.ReadUInt16(),
            TcpPort = reader.ReadUInt16(),
            UdpPort = reader.ReadUInt16(),
            UploadPort = reader.ReadUInt16(),
            MulticastPort = reader.ReadUInt16(),
            NetworkMode = reader.ReadByte(),
            Ddns = reader.ReadBytes(128),
            Alias = reader.ReadBytes(32),
            NewModelName = reader.ReadBytes(32),
            ModelType = (SunapiModelType)reader.ReadByte(),
            Version = reader.ReadUInt16(),
            HttpMode = (SunapiHttpMode)reader.ReadByte(),
            HttpsPort = reader.ReadUInt16(),
            SupportedProtocol = (SunapiSupportedProtocol)reader.ReadByte(),
            PasswordStatus = reader.ReadByte()
        };

        return result;
    }
}
