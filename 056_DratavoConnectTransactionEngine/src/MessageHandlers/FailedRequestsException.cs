namespace Dratavo.Connect.TransactionEngine.MessageHandlers;

/// <summary>Represents an exception that is thrown in a batch invocation, when there are failed request IDs.</summary>
public class FailedRequestsException : Exception
{
    /// <summary>Gets or sets the failed request ids.</summary>
    /// <value>The failed request ids.</value>
    public IEnumerable<uint> FailedRequestIds { get; private set; }

    /// <summary>Initializes a new instance of the <see cref="FailedRequestsException"/> class.</summary>
    /// <param name="failedRequestIds">The failed request ids.</param>
    public FailedRequestsException(IEnumerable<uint> failedRequestIds) => FailedRequestIds = failedRequestIds;
}
