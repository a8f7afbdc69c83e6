/*
 * Device management source; EnumMember gives the first three members custom serialized values, and
 * the others have no override.
 */
using System.Runtime.Serialization;

namespace Dratavo.Connect.Common.NetworkInventory;

public enum InventoryDeviceMangedIn
{
    [EnumMember(Value = "none")]None,
    [EnumMember(Value = "dratavoConnect")]DratavoConnect,
    [EnumMember(Value = "dratavoMobiControl")]DratavoMobicontrol,
    ManagementServer,
    MdmAgentless,
    MdmDevice,
    NotManaged,
}
