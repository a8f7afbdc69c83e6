/*
 * Three input requirement levels; None is the enum's default value.
 */
namespace Dratavo.Connect.Protocols.Stacks.Rest.Utilities;

public enum InputType
{
    None,
    Mandatory,
    Optional
}
