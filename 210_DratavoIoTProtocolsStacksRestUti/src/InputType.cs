/*
 * Marks an input as none, mandatory or optional, valued 0 to 2.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Utilities
{
    public enum InputType
    {
        None = 0,
        Mandatory = 1,
        Optional = 2
    }
}
