/*
 * A flags enum, so macro type ids can be combined bitwise, and None is zero.
 */
namespace Dratavo.IoT.ManagementServer.Services.Macros;

[Flags]
public enum MacroTypeIds
{
    None = 0,
    Unique = 1,
    DeviceProperty = 2,
    DeviceSpecial = 4,
    Counter = 8
}
