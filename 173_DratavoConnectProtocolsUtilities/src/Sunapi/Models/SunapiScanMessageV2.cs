/*
 * Holds the extended scan message, whose requests carry DEF_REQ_SCAN_EXT, and converts it to and
 * from its binary layout. As with the version 1 message, Serialize writes the mode byte first, and
 * Deserialize receives a mode the caller has already read. The layouts differ: here a one-byte
 * IsOnlySupportSunapi comes before Port, and StatusUpnp takes one byte instead of two. Ddns is 128
 * bytes. Alias, model name, model type, version, HTTP mode, HTTPS port, protocol and password
 * status replace the reserved bytes.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public class SunapiScanMessageV2 : ISunapiScanMessage
{
    public SunapiMessageMode Mode { get; set; }
    public byte[] PacketId { get; set; } = new byte[18];
    public byte[] Mac { get; set; } = new byte[18];
    public byte[] Ip { get; set; } = new byte[16];
    public byte[] SubnetMask { get; set; } = new byte[16];
    public byte[] Gateway { get; set; } = new byte[16];
    public byte[] Password { get; set; } = new byte[20];
    public byte IsOnlySupportSunapi { get; set; }
    public ushort Port { get; set; }
    public byte StatusUpnp { get; set; }
    public byte[] DeviceName { get; set; } = new byte[10];
    public ushort HttpPort { get; set; }
    public ushort DevicePort { get; set; }
    public ushort TcpPort { get; set; }
    public ushort UdpPort { get; set; }
    public ushort UploadPort { get; set; }
    public ushort MulticastPort { get; set; }
    public byte NetworkMode { get; set; }
    /// <summary>
    /// Ddns and the two arrays after it must keep these lengths for Deserialize to read back what
    /// Serialize wrote.
    /// </summary>
    public byte[] Ddns { get; set; } = new byte[128];
    public byte[] Alias { get; set; } = new byte[32];
    public byte[] NewModelName { get; set; } = new byte[32];
    public SunapiModelType ModelType { get; set; }
    public ushort Version { get; set; }
    public SunapiHttpMode HttpMode { get; set; }
    public ushort HttpsPort { get; set; }
    public SunapiSupportedProtocol SupportedProtocol { get; set; }
    public byte PasswordStatus { get; set; }

    public static SunapiScanMessageV2 CreateRequest(byte[] packetId) => new SunapiScanMessageV2
    {
        PacketId = packetId,
        Mode = SunapiMessageMode.DEF_REQ_SCAN_EXT,
    };

    /// <summary>
    /// Fields are written in declaration order, with each ushort little-endian and each enum as a
    /// single byte. With the default sizes the message is: mode 1, arrays 104, flag 1, port 2,
    /// status 1, name 10, six ports 12, network mode 1, arrays 128+32+32, then 1+2+1+2+1+1 for the
    /// trailing fields. That is 332 bytes in all.
    /// </summary>
    public byte[] Serialize()
    {
        using var ms = new MemoryStream();
        using var bw = new BinaryWriter(ms);

        bw.Write((byte)Mode);
        bw.Write(PacketId);
        bw.Write(Mac);
        bw.Write(Ip);
        bw.Write(SubnetMask);
        bw.Write(Gateway);
        bw.Write(Password);
        bw.Write(IsOnlySupportSunapi);
        bw.Write(Port);
        bw.Write(StatusUpnp);
        bw.Write(DeviceName);
        bw.Write(HttpPort);
        bw.Write(DevicePort);
        bw.Write(TcpPort);
        bw.Write(UdpPort);
        bw.Write(UploadPort);
        bw.Write(MulticastPort);
        bw.Write(NetworkMode);
        bw.Write(Ddns);
        bw.Write(Alias);
        bw.Write(NewModelName);
        bw.Write((byte)ModelType);
        bw.Write(Version);
        bw.Write((byte)HttpMode);
        bw.Write(HttpsPort);
        bw.Write((byte)SupportedProtocol);
        bw.Write(PasswordStatus);

        return ms.ToArray();
    }

    /// <summary>
    /// Consumes the 331 bytes after the mode. Enum bytes are cast with no range check, so an
    /// unknown value becomes an unnamed enum value rather than an error.
    /// </summary>
    public static SunapiScanMessageV2 Deserialize(SunapiMessageMode mode, BinaryReader reader)
    {
        return new SunapiScanMessageV2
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
            PasswordStatus = reader.ReadByte(),
        };
    }
}
