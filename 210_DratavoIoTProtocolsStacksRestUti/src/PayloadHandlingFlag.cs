/*
 * Selects how payload fields are handled; Strict is 0, so an unassigned value of this type reads
 * as Strict.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum PayloadHandlingFlag
    {
        Strict = 0, //Default
        IgnoreMissingFields = 1,
        IgnoreMissingNullAndEmptyFields=2
    }
}
