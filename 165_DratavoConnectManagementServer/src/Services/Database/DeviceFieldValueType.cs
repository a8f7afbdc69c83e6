/*
 * Kinds of value a device field holds, each with an explicit number.
 */
namespace Dratavo.Connect.ManagementServer.Services.Database;

public enum DeviceFieldValueType
{
    String = 0,
    Number = 1,
    Date = 2,
    DateTime = 3,
    Common = 4
}
