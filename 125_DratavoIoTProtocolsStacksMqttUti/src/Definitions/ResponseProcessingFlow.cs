/*
 * Four response processing flows; the default zero value is Unknown.
 */
namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;

public enum ResponseProcessingFlow
{
    Unknown,
    RpcInfo,
    RpcCommand,
    LongRunningCommand
}
