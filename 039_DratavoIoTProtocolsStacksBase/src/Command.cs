/*
 * Commands are paired with the current state to pick the next state.
 */
namespace Dratavo.IoT.Protocols.Stacks.Base
{
    public enum Command
    {
        Start = 0,
        Success = 1,
        Error = 2,
        Skip = 3,
    }
}
