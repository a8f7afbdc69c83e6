/*
 * Declares HTTPCode (0, the default) and ApplicationCode (1) as status kinds.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum ResponseStatusType
{
    HTTPCode,
    ApplicationCode
}
