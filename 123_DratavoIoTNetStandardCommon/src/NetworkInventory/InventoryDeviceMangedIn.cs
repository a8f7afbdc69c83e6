/*
 * Where an inventory device is managed. The EnumMember values set the serialized names, which
 * differ from the member names.
 */
using System.Runtime.Serialization;

namespace Dratavo.IoT.NetStandardCommon.NetworkInventory
{
    public enum InventoryDeviceMangedIn
    {
        [EnumMember(Value = "none")]
        None,

        [EnumMember(Value = "dratavoConnect")]
        DratavoConnect,

        [EnumMember(Value = "dratavoMobiControl")]
        DratavoMobicontrol
    }
}
