/*
 * Names for parser objects; None is zero and the others count up from one.
 */
namespace Dratavo.Connect.Protocols.Stacks.Base;

public enum CommonParserObjectNames
{
    None = 0,
    Input,
    Settings,
    ClusterSettings,
    StateObject,
}
