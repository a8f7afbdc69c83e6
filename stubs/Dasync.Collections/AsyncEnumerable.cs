// Stand-in for the Dasync.Collections package (AsyncEnumerable<T> with a yield-style producer,
// ParallelForEachAsync): only the members 156's BrokerServer calls.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Dasync.Collections
{
    public static class AsyncEnumerator<T>
    {
        /// <summary>Hands one item at a time from the producer to the consumer.</summary>
        public sealed class Yield
        {
            private readonly ChannelWriter<T> _writer;
            private readonly CancellationToken _cancellationToken;

            internal Yield(ChannelWriter<T> writer, CancellationToken cancellationToken)
            {
                _writer = writer;
                _cancellationToken = cancellationToken;
            }

            public Task ReturnAsync(T item) => _writer.WriteAsync(item, _cancellationToken).AsTask();
        }
    }

    /// <summary>An asynchronous sequence produced by a generator that calls <c>yield.ReturnAsync</c>.</summary>
    public class AsyncEnumerable<T>
    {
        /// <summary>
        /// This stub can be consumed only through ParallelForEachAsync. The package's
        /// AsyncEnumerable&lt;T&gt; also implements IAsyncEnumerable&lt;T&gt; and can be enumerated
        /// directly.
        /// </summary>
        private readonly Func<AsyncEnumerator<T>.Yield, Task> _producer;

        public AsyncEnumerable(Func<AsyncEnumerator<T>.Yield, Task> producer)
        {
            _producer = producer ?? throw new ArgumentNullException(nameof(producer));
        }

        internal async Task ProduceAsync(ChannelWriter<T> writer, CancellationToken cancellationToken)
        {
            Exception error = null;
            try
            {
                await _producer(new AsyncEnumerator<T>.Yield(writer, cancellationToken)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                error = ex;
            }
            writer.TryComplete(error);
        }
    }

    public static class ParallelForEachExtensions
    {
        /// <summary>
        /// Runs <paramref name="body"/> for each item with at most <paramref name="maxDegreeOfParallelism"/>
        /// running at once; completes when the sequence ends and all bodies are done, and throws
        /// what the producer or any body threw.
        /// </summary>
        public static async Task ParallelForEachAsync<T>(this AsyncEnumerable<T> collection, Func<T, Task> body,
            int maxDegreeOfParallelism, CancellationToken cancellationToken = default)
        {
            if (maxDegreeOfParallelism <= 0)
                maxDegreeOfParallelism = Environment.ProcessorCount;
            var channel = Channel.CreateBounded<T>(1);
            var producer = collection.ProduceAsync(channel.Writer, cancellationToken);
            var throttle = new SemaphoreSlim(maxDegreeOfParallelism);
            var running = new List<Task>();
            var errors = new List<Exception>();
            try
            {
                while (await channel.Reader.WaitToReadAsync(cancellationToken).ConfigureAwait(false))
                {
                    while (channel.Reader.TryRead(out var item))
                    {
                        await throttle.WaitAsync(cancellationToken).ConfigureAwait(false);
                        running.RemoveAll(t => t.IsCompleted);
                        running.Add(RunOne(item));
                    }
                }
            }
            catch (Exception ex)
            {
                errors.Add(ex);
            }

            try
            {
                await Task.WhenAll(running).ConfigureAwait(false);
            }
            catch
            {
                foreach (var t in running)
                    if (t.Exception != null) errors.AddRange(t.Exception.InnerExceptions);
            }
            await producer.ConfigureAwait(false);
            if (errors.Count == 1)
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(errors[0]).Throw();
            if (errors.Count > 1)
                throw new AggregateException(errors);

            async Task RunOne(T item)
            {
                try
                {
                    await body(item).ConfigureAwait(false);
                }
                finally
                {
                    throttle.Release();
                }
            }
        }
    }
}
