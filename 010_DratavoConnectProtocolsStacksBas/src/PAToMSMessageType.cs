/*
 * Message kinds that the statistics service takes on its response and alert signals.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base;

public enum PAToMSMessageType
{
    SuccessResponse,

    ErrorResponse,

    Alert,
}
