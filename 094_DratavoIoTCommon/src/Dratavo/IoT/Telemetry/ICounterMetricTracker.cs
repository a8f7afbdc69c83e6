/*
 * Declares counter operations: step up or down, shift by a signed delta, or set an absolute gauge
 * value. Only Increment and Change accept key-value tags, and the tags default to null.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.Telemetry;

public interface ICounterMetricTracker
{
    void Increment(IReadOnlyList<KeyValuePair<string, object>> tags = null);
    void Decrement();
    void Change(long delta, IReadOnlyList<KeyValuePair<string, object>> tags = null);
    void SetGauge(long value);
}
