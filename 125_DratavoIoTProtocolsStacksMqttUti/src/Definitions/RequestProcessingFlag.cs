/*
 * Three request processing flags; the default zero value is Regular.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;

public enum RequestProcessingFlag
{
    Regular,
    Connect,
    Disconnect
}
