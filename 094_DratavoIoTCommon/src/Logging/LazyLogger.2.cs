/*
 * Wraps a Serilog logger tagged with a given type, creating it from the static Log only on first
 * use.
 */
using Serilog;
using Serilog.Events;
using Dratavo.IoT.Common.Definitions;
using System;

namespace Dratavo.IoT.Common.Logging;

public sealed partial class LazyLogger : ILogger
{
    public LazyLogger(Type t)
    {
        lazy = new Lazy<ILogger>(() => Log.ForContext(t));
    }

    public void Write(LogEvent logEvent)
    {
        // The first write builds the logger from whatever Log.Logger is at that moment, and later
        // writes reuse it.
        lazy.Value.Write(logEvent);
    }
}
