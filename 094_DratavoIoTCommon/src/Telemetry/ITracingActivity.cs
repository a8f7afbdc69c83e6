/*
 * A disposable tracing activity that accepts tags and can be marked useless.
 */
using System;

namespace Dratavo.IoT.Common.Telemetry;

public interface ITracingActivity : IDisposable
{
    void SetUseless();
    void AddTag(string id, object val);
}
