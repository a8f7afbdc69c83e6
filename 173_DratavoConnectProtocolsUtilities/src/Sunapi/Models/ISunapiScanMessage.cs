/*
 * Exposes a SUNAPI scan message's device name, MAC and IP as raw byte arrays.
 */
namespace Dratavo.Connect.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public interface ISunapiScanMessage
{
    byte[] DeviceName { get; }
    byte[] Mac { get; }
    byte[] Ip { get; }
}
