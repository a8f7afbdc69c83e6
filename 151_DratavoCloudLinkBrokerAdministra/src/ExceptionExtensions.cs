namespace Dratavo.CloudLink.Broker.Administration;

internal static class ExceptionExtensions
{
    /// <summary>
    ///     The exception's type, message, inner exceptions and stack trace.
    /// </summary>
    public static string GetDetailedDescription(this Exception exception) => exception.ToString();
}
