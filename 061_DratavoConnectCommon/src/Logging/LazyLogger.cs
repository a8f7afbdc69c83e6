using Serilog.Core;

namespace Dratavo.Connect.Common.Logging;

/// <summary>
/// This Logger implementation provides delayed instanced creation of Serilog.
/// To avoid Serilog unexpected builder lose when the Serilog code controlled by DI container inside library init code
/// Drawback: all logging operations have minimal overhead.
/// </summary>
public sealed class LazyLogger(Type t) : Serilog.ILogger
{
    /// <summary>
    /// Serilog.Log.ForContext runs on first write only, so a logger configured later is still
    /// picked up.
    /// </summary>
    private readonly Lazy<Serilog.ILogger> lazy = new(() => Serilog.Log.ForContext(t));
    public void Write(Serilog.Events.LogEvent logEvent)
    {
        // Each write reads the Lazy value, adding small overhead to every logging call.
        lazy.Value.Write(logEvent);
    }
}
