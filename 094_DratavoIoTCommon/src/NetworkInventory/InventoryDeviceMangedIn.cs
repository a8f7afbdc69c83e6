/*
 * Names which management product handles an inventory device. The EnumMember values give the
 * serialized text for each member.
 */
using System.Runtime.Serialization;

namespace Dratavo.IoT.Common.NetworkInventory;

public enum InventoryDeviceMangedIn
{
    [EnumMember(Value = "none")]
    None = 0,
    [EnumMember(Value = "dratavoConnect")]
    DratavoConnect = 1,
    [EnumMember(Value = "dratavoMobiControl")]
    DratavoMobicontrol = 2,
}
