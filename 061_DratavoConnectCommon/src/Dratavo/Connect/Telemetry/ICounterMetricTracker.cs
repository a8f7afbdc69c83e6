namespace Dratavo.Connect.Telemetry;

/// <summary>
/// Counter operations; SetGauge sets an absolute value and is not mixed with Increment, Decrement
/// or Change on one metric.
/// </summary>
public interface ICounterMetricTracker
{
    /// <summary>
    /// Add one to the counter.
    /// Optionally adds tags to the counter.
    /// </summary>
    void Increment(IReadOnlyList<KeyValuePair<string, object?>>? tags = null);
    
    /// <summary>
    /// Subtract one from the counter.
    /// </summary>
    void Decrement();
    
    /// <summary>
    /// Add or subtract a specific number from the value. 
    /// If delta is negative, the number is subtracted from the value
    /// </summary>
    void Change(long delta, IReadOnlyList<KeyValuePair<string, object?>>? tags = null);
    
    /// <summary>
    /// Set the counter value to a specific number.
    /// Cannot be combined (for a specific metric) with Concrete.Core counters that use Increment / Decrement / Change
    /// </summary>
    void SetGauge(long value);
}
