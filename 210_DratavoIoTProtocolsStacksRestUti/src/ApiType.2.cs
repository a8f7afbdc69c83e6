/*
 * Declares three named values, Server, Hub and Device, numbered 0 to 2.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum ApiType
{
    Server,
    Hub,
    Device
}
