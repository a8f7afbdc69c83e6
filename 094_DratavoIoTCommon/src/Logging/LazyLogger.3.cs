/*
 * Builds a Serilog logger for the given type only when the first event is written, then forwards
 * events to it.
 */
using System;
using Serilog;
using Serilog.Events;

namespace Dratavo.IoT.Common.Logging
{
    public sealed partial class LazyLogger : ILogger
    {
        public LazyLogger(Type t)
        {
            // The factory reads the global Serilog logger at first use, so configuration applied
            // after construction still takes effect.
            lazy = new Lazy<ILogger>(() => global::Serilog.Log.ForContext(t));
        }

        public void Write(LogEvent logEvent) => lazy.Value.Write(logEvent);
    }
}
