/*
 * Defers creating a Serilog logger scoped to the given type until the first event is written, so
 * it uses whatever global logger is configured by then.
 */
using System;
using Serilog;
using Serilog.Events;

namespace Dratavo.Connect.Common.Logging
{
    public sealed class LazyLogger(Type t) : ILogger
    {
        private readonly Lazy<ILogger> lazy = new(() => global::Serilog.Log.ForContext(t));

        public void Write(LogEvent logEvent) => lazy.Value.Write(logEvent);
    }
}
