/*
 * Holds the outcome of one pending request. The result handler sets it once through SetXtsResult,
 * and the sender awaits it through WaitForResultAsync, which a cancellation token can cut short. A
 * faulted wait yields null instead of an exception.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Ipc.Transport.Models;
using Dratavo.XTSocket.Ipc.Transport.RpcLayer.Interfaces;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.XTSocket.Ipc.Transport.RpcLayer
{
    internal class QueryCompletion : IQueryCompletion
    {
        private readonly ILogger<QueryCompletion> logger;
        private readonly TaskCompletionSource<XtsResult> completionSource;

        public QueryCompletion(ILogger<QueryCompletion> logger = null)
        {
            this.logger = logger ?? NullLogger<QueryCompletion>.Instance;
            // RunContinuationsAsynchronously keeps SetResult from running the waiter's
            // continuation inline on the thread that delivers the result.
            this.completionSource = new TaskCompletionSource<XtsResult>(TaskCreationOptions.RunContinuationsAsynchronously);
        }
        
        public void SetXtsResult(XtsResult result)
        {
            // SetResult may succeed only once, so a second result with the same query id makes
            // this call throw InvalidOperationException.
            this.completionSource.SetResult(result);
        }

        public async Task<XtsResult> WaitForResultAsync(CancellationToken cancellationToken)
        {
            var waitTask = this.TryWaitingAsync();
            // Task.Delay(-1, token) never finishes unless the token is cancelled; if it finishes
            // first, the wait ends with OperationCanceledException even though the completion
            // source stays unset.
            if (await Task.WhenAny(waitTask, Task.Delay(-1, cancellationToken)).ConfigureAwait(false) != waitTask)
            {
                throw new OperationCanceledException(cancellationToken);
            }

            return await waitTask.ConfigureAwait(false);

        }

        private async Task<XtsResult> TryWaitingAsync()
        {
            try
            {
                return await this.completionSource.Task.ConfigureAwait(false);
            }
            catch (Exception e)
            {
                this.logger.LogWarning(e, "Unexpected error in WaitForResultAsync: {Msg}", e.Message);
                return null;
            }
        }
    }
}
