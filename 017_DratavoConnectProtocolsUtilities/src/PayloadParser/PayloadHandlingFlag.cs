/*
 * Payload parsing modes; Strict comes first, so it is the zero default.
 */
namespace Dratavo.Connect.Protocols.Utilities.PACommon.PayloadParser
{
    public enum PayloadHandlingFlag
    {
        Strict,
        IgnoreMissingFields,
        IgnoreMissingNullAndEmptyFields,
    }
}
