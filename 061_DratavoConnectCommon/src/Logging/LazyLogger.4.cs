using System;
using Serilog;
using Serilog.Events;

namespace Dratavo.Connect.Common.Logging;

/**
 * A Serilog.ILogger implementation that forwards log events to the underlying
 * logger, deferring the context determination until the first log-method
 * happens to be called. 
 * 
 * <p>
 * This allows logger-instances to be constructed when Serilog is not yet
 * initialized, while keeping the caller's FQN in the
 * "SourceContext"-property.
 */
public sealed class LazyLogger(Type t) : ILogger
{
    /// <summary>
    /// Only this method needs overriding, since Serilog's other ILogger members funnel into Write;
    /// the first call binds the context.
    /// </summary>
    public void Write(LogEvent logEvent) =>
        lazy.Value
            .Write(logEvent);

    /// <summary>
    /// Log.ForContext is deferred until the first write, so construction never touches the global
    /// logger.
    /// </summary>
    private readonly Lazy<ILogger> lazy = new(
        () => global::Serilog.Log.ForContext(t));
}
