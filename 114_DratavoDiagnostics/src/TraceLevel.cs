namespace Dratavo.Diagnostics;

/// <summary>
/// Severity of a trace message, most severe first. Each value is one below the
/// <see cref="System.Diagnostics.TraceLevel"/> a switch needs to let it through (Error = 0 passes
/// a switch at Error, Verbose = 3 only a switch at Verbose); the names that callers use for the
/// same severity share its value.
/// </summary>
public enum TraceLevel
{
    Error = 0,
    Exception = Error,
    Important = Error,
    Warning = 1,
    Info = 2,
    Information = Info,
    Verbose = 3
}
