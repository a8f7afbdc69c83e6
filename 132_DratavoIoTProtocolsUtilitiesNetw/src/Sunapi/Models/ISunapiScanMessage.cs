/*
 * Raw byte fields of a scan message: device name, MAC and IP.
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public interface ISunapiScanMessage
{
    byte[] DeviceName { get; }

    byte[] Mac { get; }

    byte[] Ip { get; }
}
