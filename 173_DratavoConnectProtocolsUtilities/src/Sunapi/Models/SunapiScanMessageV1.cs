/*
 * Holds the version 1 scan message as fixed-size byte arrays and 16-bit fields, and converts it to
 * and from its binary layout. Serialize writes the mode byte first. Deserialize expects the caller
 * to have read that byte already and passes it in.
 */
using System.Buffers.Binary;
using System.IO;
using System.Runtime.CompilerServices;

namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public class SunapiScanMessageV1 : ISunapiScanMessage
{
    /// <summary>
    /// The array sizes fix the layout. BinaryWriter writes arrays with no length prefix, so an
    /// array of another length, such as a packet id passed to CreateRequest, shifts every later
    /// field.
    /// </summary>
    public byte[] PacketId { get; set; } = new byte[18];
    public byte[] Mac { get; set; } = new byte[18];
    public byte[] Ip { get; set; } = new byte[16];
    public byte[] SubnetMask { get; set; } = new byte[16];
    public byte[] Gateway { get; set; } = new byte[16];
    public byte[] Password { get; set; } = new byte[20];
    public ushort Port { get; set; }
    public ushort StatusUpnp { get; set; }
    public byte[] DeviceName { get; set; } = new byte[10];
    public ushort HttpPort { get; set; }
    public ushort DevicePort { get; set; }
    public ushort TcpPort { get; set; }
    public ushort UdpPort { get; set; }
    public ushort UploadPort { get; set; }
    public ushort MulticastPort { get; set; }
    public byte NetworkMode { get; set; }
    public byte Reserved1 { get; set; }
    public byte[] Ddns { get; set; } = new byte[39];
    public byte[] Reserved2 { get; set; } = new byte[90];

    public static SunapiScanMessageV1 CreateRequest(byte[] packetId) => new SunapiScanMessageV1
        {
            PacketId = packetId,
            Mode = SunapiMessageMode.DEF_REQ_SCAN,
        };

    /// <summary>
    /// Fields are written in declaration order, with each ushort little-endian. With the default
    /// array sizes the message is: mode 1, arrays 104 (18+18+16+16+16+20), port and UPnP status 4,
    /// name 10, six ports 12, two single bytes 2, then trailing arrays of 39 and 90. That is 262
    /// bytes in all.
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
        bw.Write(Reserved1);
        bw.Write(Ddns);
        bw.Write(Reserved2);

        return ms.ToArray();
    }

    /// <summary>
    /// Reads the same 261 bytes after the mode, in the same order. At end of stream ReadBytes
    /// returns a shorter array, while ReadUInt16 and ReadByte throw EndOfStreamException.
    /// </summary>
    public static SunapiScanMessageV1 Deserialize(SunapiMessageMode mode, BinaryReader reader)
    {
        return new SunapiScanMessageV1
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
            Reserved2 = reader.ReadBytes(90),
        };
    }

    public SunapiMessageMode Mode { get; set; }
}
