/*
 * Numeric type codes 21 through 28, one per message kind, stored as uint values.
 */
namespace CommCommon;

public enum MessageType : uint
{
    MessageInit = 21,
    MessageFromClient = 22,
    ProtocolAdapterInfoMessage = 23,
    MessageFromServer = 24,
    OrchestrationWrapped = 25,
    PrintServerHello = 26,
    PrintServerMessage = 27,
    PrintServerInitInfo = 28
}
