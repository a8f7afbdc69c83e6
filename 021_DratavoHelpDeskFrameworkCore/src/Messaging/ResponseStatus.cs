namespace Dratavo.HelpDesk.Framework.Messaging
{
    /// <summary>
    /// Outcome of delivering or handling a message, ordered by severity: when several recipients or
    /// handlers answer, the highest value is the result.
    /// </summary>
    public enum ResponseStatus
    {
        NotRead = 0,
        Success = 1,
        OK = Success,
        Done = Success,
        Completed = Success,
        ErrorDontRetry = 2,
        UnrecoverableFailure = 3
    }
}
