/*
 * Byte codes for scan message modes, in plain and extended forms.
 */
namespace Dratavo.IoT.Protocols.Utilities.NetworkLocator.Sunapi.Models;

public enum SunapiMessageMode : byte
{
    DEF_REQ_SCAN = 0x1,
    DEF_REQ_SCAN_EXT = 0x6,
    DEF_RES_SCAN = 0xB,
    DEF_RES_SCAN_EXT = 0xC
}
