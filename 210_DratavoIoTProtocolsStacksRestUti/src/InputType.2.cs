/*
 * Declares None, Mandatory and Optional, numbered 0 to 2 by default.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities;

public enum InputType
{
    None,
    Mandatory,
    Optional
}
