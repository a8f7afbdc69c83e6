namespace Dratavo.Connect.Common.Timers;

/// <summary>
/// The factory used for timers creation.
/// It allows injection of fully mocked MS time for unit testing.
/// </summary>
public interface ITimeTimerFactory
{
    /// <summary>
    /// ITimer Factory
    /// </summary>
    ITimer BuildTimer(TimerCallback callback, object state, int dueTime, int period);

    /// <summary>
    /// Returns UTC time with offset on mocking level
    /// </summary>
    DateTimeOffset DateTimeOffsetUtc { get; }
    /// <summary>
    /// returns  UTC time on mocking level
    /// </summary>

    DateTime DateTimeUtc { get; }
}
