/*
 * Gives one token that cancels when the parent token cancels or a timeout elapses, and reports
 * whether the timeout fired; Dispose frees the sources it created.
 */
namespace Dratavo.Connect.Common;

public class CancellationTokenTimeoutWrapper : IDisposable
{
    private readonly CancellationTokenSource? timeoutCancellationTokenSource;
    private readonly CancellationTokenSource? combinedCancellationTokenSource;

    public CancellationTokenTimeoutWrapper(CancellationToken parentToken, TimeSpan timeout)
    {
        Token = parentToken;

        // A zero timeout means no timeout: Token stays the parent token and IsTimeoutRequested
        // stays false.
        if (timeout == TimeSpan.Zero)
        {
            return;
        }

        if (parentToken.CanBeCanceled)
        {
            timeoutCancellationTokenSource = new(timeout);
            combinedCancellationTokenSource = CancellationTokenSource.CreateLinkedTokenSource(parentToken, timeoutCancellationTokenSource.Token);
            Token = combinedCancellationTokenSource.Token;
            return;
        }

        // A parent that can never cancel needs no linking, so the timeout source alone supplies
        // the token.
        timeoutCancellationTokenSource = new(timeout);
        Token = timeoutCancellationTokenSource.Token;
    }

    public CancellationToken Token { get; }

    public bool IsTimeoutRequested => timeoutCancellationTokenSource?.IsCancellationRequested ?? false;

    public void Dispose()
    {
        combinedCancellationTokenSource?.Dispose();
        timeoutCancellationTokenSource?.Dispose();
    }
}
