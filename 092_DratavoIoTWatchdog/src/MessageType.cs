/*
 * Colour choice passed to SetTextOnControl: GOOD green, BAD pink, NEUTRAL white, LEAVEIT keeps the
 * current colour.
 */
namespace Dratavo.IoT.Watchdog
{
    public enum MessageType
    {
        GOOD, BAD, NEUTRAL, LEAVEIT
    }
}
