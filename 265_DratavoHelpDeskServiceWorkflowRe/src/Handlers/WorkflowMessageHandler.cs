using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;
using log4net;
using Dratavo.HelpDesk.Framework.Messaging;
using Dratavo.HelpDesk.Framework.Messaging.Configuration;

namespace Dratavo.HelpDesk.Service.Workflow.RestApi.Handlers
{
    /// <summary>
    /// Base of the workflow's message handlers. A failed message is thrown back to its sender, whose messenger sends
    /// it again; once it has failed on more deliveries than the retry configuration's MaxRetries, it is logged and
    /// answered <see cref="ResponseStatus.ErrorDontRetry"/>.
    /// </summary>
    public abstract class WorkflowMessageHandler<T> : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(WorkflowMessageHandler<T>));

        private readonly ConcurrentDictionary<Guid, int> _failures = new ConcurrentDictionary<Guid, int>();

        protected WorkflowMessageHandler(IMessageRetryConfig retryConfig)
        {
            RetryConfig = retryConfig;
        }

        protected IMessageRetryConfig RetryConfig { get; }

        /// <summary>
        /// Handles a received message; the subscriber the messenger calls.
        /// </summary>
        public ResponseStatus Handle(IMessage<T> message)
        {
            try
            {
                var status = HandleMessage(message.TypedContent).GetAwaiter().GetResult();
                _failures.TryRemove(message.Id, out _);
                return status;
            }
            catch (Exception ex)
            {
                var failures = _failures.AddOrUpdate(message.Id, 1, (id, count) => count + 1);
                if (failures <= RetryConfig.MaxRetries)
                {
                    Log.Warn($"Message {message.Name} {message.Id} failed ({failures} of {RetryConfig.MaxRetries + 1} tries)", ex);
                    throw;
                }

                _failures.TryRemove(message.Id, out _);
                Log.Error($"Message {message.Name} {message.Id} failed on its last try", ex);
                return ResponseStatus.ErrorDontRetry;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract Task<ResponseStatus> HandleMessage(T message);

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
