/*
 * Forwards Serilog events to a logger for type t, which is built from the global Log on the first
 * write.
 */
using System;
using Serilog;
using Serilog.Events;

namespace Dratavo.Connect.Common.Logging
{
    public sealed partial class LazyLogger : ILogger
    {
        public LazyLogger(Type t)
        {
            // Deferring ForContext means a Log.Logger configured after construction still takes
            // effect.
            this.lazy = new Lazy<ILogger>(() =>
            {
                return global::Serilog.Log.ForContext(t);
            });
        }

        public void Write(LogEvent logEvent)
        {
            lazy.Value.Write(logEvent);
        }
    }
}
