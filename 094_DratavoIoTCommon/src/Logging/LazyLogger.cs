/*
 * A Serilog logger that calls Log.ForContext(t) only on its first Write, so a global logger
 * configured after construction is still used.
 */
using System;
using Serilog;
using Serilog.Events;

namespace Dratavo.IoT.Common.Logging;

public sealed class LazyLogger(Type t) : ILogger
{
    private readonly Lazy<ILogger> lazy = new(() => Serilog.Log.ForContext(t));

    public void Write(LogEvent logEvent) => lazy.Value.Write(logEvent);
}
