/*
 * Read-only contract exposing the event string that a condition is tied to.
 */
namespace Dratavo.IoT.RuleEngine.RuleContext.Events
{
    public interface IEventContext
    {
        string Event { get; }
    }
}
