/*
 * Extension methods for bit flags, loose value conversion, connecting clients, timeouts and
 * cancellation, awaiting on a chosen scheduler, and sending paged streams. ConvertTo is the core
 * of the conversion helpers: it maps DateTime to and from Windows file time and Guid from text,
 * falls back to int-based bool and enum parsing, and yields null rather than throwing.
 * ConnectAsync builds a Client from the environment, waits with TimeoutWait, checks the link with
 * IsSecure, and either returns the connection or disposes the client. The custom awaitables resume
 * the awaiting code on a given TaskScheduler through ContinueWith and rethrow the task's outcome
 * in GetResult.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Dratavo.TelnoNex.PerfMetrics;

namespace Dratavo.Comm.Protocol
{
    public static class Extension
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool TestBit(this uint flags, uint bit)
        {
            // Treats bit as a mask and is true when any of its bits is set, not all of them.
            return (flags & bit) != 0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void SetBit(ref uint flags, uint bit, bool on = true)
        {
            // Clearing first lets one call both set and clear; e.g. flags=0b0110, bit=0b0010,
            // on=false gives 0b0100, and on=true gives 0b0110 again.
            flags &= ~bit;
            if (on)
            {
                flags |= bit;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long ToInt64(this DateTime dt, long def = 0)
        {
            // ConvertTo yields dt.ToFileTime(); null comes back only when that conversion throws,
            // and def is returned then.
            object? value = ConvertTo(dt, typeof(long));

            return value == null ? def : (long) value;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static DateTime ToDateTime(this long ft)
        {
            // A file time of 0 yields DateTime.MinValue rather than 1601-01-01. A value
            // FromFileTime rejects, such as a negative one, also makes ConvertTo return null, so
            // MinValue comes back.
            object? dt = ConvertTo(ft, typeof(DateTime));

            return dt == null ? DateTime.MinValue : (DateTime) dt;
        }

        /// <summary>
        /// Returns null for a null source or a failed conversion. Exceptions are caught, and only
        /// bool and enum targets get a second attempt.
        /// </summary>
        public static object? ConvertTo(this object? source, Type targetType)
        {
            if (source == null) return null;

            object? result = null;

            try
            {
                // An exact type match is returned as the same object, unconverted.
                if (source.GetType() == targetType)
                {
                    result = source;
                }
                else if (source is DateTime dt && (targetType == typeof(long) || targetType == typeof(ulong)))
                {
                    // A file time counts 100-nanosecond intervals since 1601 UTC; a ulong target
                    // converts that long through ChangeType.
                    result = dt.ToFileTime();
                    if (targetType != typeof(long))
                    {
                        result = Convert.ChangeType(result, targetType);
                    }
                }
                else if (targetType == typeof(DateTime))
                {
                    // ldt stays MinValue unless a string source parses as a date.
                    DateTime ldt = DateTime.MinValue;
                    long lft = 0;

                    if (source is long l)
                    {
                        lft = l;
                    }
                    else if (source is ulong)
                    {
                        lft = (long) Convert.ChangeType(source, typeof(long))!;
                    }
                    else if (source is string s && DateTime.TryParse(s, out ldt) == false)
                    {
                        lft = (long) Convert.ChangeType(source, typeof(long))!;
                    }

                    // lft is 0 for a parsed date string, a zero number, or a source of another
                    // type such as int, so all of these produce ldt, which is either the parsed
                    // date or MinValue.
                    if (lft != 0)
                    {
                        result = DateTime.FromFileTime(lft);
                    }
                    else
                    {
                        result = ldt;
                    }
                }
                else if (targetType == typeof(Guid))
                {
                    // Text that does not parse leaves value as the default Guid instead of
                    // failing.
                    Guid.TryParse(source.ToString(), out Guid value);
                    result = value;
                }
                else
                {
                    // All other targets go through Convert.ChangeType, which needs an IConvertible
                    // source; a cast error or format error lands in the catch below.
                    result = Convert.ChangeType(source, targetType);
                }
            }
            catch
            {
                // Fallback for numeric strings to bool: "0" gives false and "5" gives true, while
                // "yes" stays null.
                if (targetType == typeof(bool) && source is string s1)
                {
                    if (int.TryParse(s1, out int i))
                    {
                        result = i != 0;
                    }
                }
                else if (targetType.GetTypeInfo().IsEnum)
                {
                    try
                    {
                        result = Enum.Parse(targetType, source.ToString());
                    }
                    catch
                    {
                        // ignore
                    }
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static T ConvertTo<T>(this object? source)
        {
            // When T is a value type and the conversion returned null, unboxing the null throws
            // instead of giving default(T).
            return (T) source.ConvertTo(typeof(T))!;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static PerformanceTimer BeginTimer(this PerformanceTracer.Counter? counter)
        {
            // A null counter gives a default PerformanceTimer, so callers can time without a null
            // check.
            return counter?.StartTimer() ?? default;
        }

        /// <summary>
        /// Returns the connected ICommConnection, or null when the connect result is false or the
        /// link is refused as insecure. The Client is disposed whenever no connection is returned
        /// or an exception escapes, so the caller owns it only through the returned connection.
        /// </summary>
        public static async Task<ICommConnection?> ConnectAsync(this CommEnvironment environment, string host, int port, X509Certificate? clientCertificate = null, bool secureConnectionOnly = false, int timeoutMilliseconds = -1, int reconnectInterval = -1)
        {
            if (environment == null)
            {
                throw new ArgumentNullException(nameof(environment));
            }

            if (host == null)
            {
                throw new ArgumentNullException(nameof(host));
            }

            Client client = new Client(environment.Configuration, environment.ConnectionIdManager, environment.BufferManager);

            try
            {
                Uri? uri = host.StartsWith(Uri.UriSchemeHttp + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase) || host.StartsWith(Uri.UriSchemeHttps + Uri.SchemeDelimiter, StringComparison.OrdinalIgnoreCase) ? new Uri(host) : null;
                if (uri != null)
                {
                    host = uri.Host;

                    if (port <= 0)
                    {
                        port = uri.Port;
                    }
                }

                // A non-positive timeout waits with no limit. A timeout throws TimeoutException,
                // which the catch below turns into disposal followed by a rethrow.
                ICommConnection? conn = await client.ConnectAsync(host, port, reconnectInterval, clientCertificate).TimeoutWait(timeoutMilliseconds) ? (ICommConnection) client.UserContext! : null;
                // With secureConnectionOnly, a connected link that fails IsSecure is logged,
                // disconnected and treated as no connection.
                if (secureConnectionOnly && conn?.DataLink?.IsConnected == true && conn.DataLink.IsSecure() == false)
                {
                    Log.Error($"ConnectAsync: Disconnect host {host}:{port} as it is not secure: {conn.DataLink.SslError}, {conn.DataLink.RemoteCertificateStatus}");
                    conn.Disconnect();

                    conn = null;
                }

                // When the handler supports Comm2 with auto-upgrade, the context starts on Comm1
                // and is flagged to upgrade later.
                if (conn is CommContext context && MessageProtocolHandler.SupportedVersion == CommVersion.Comm2 && MessageProtocolHandler.AutoUpgrade)
                {
                    context.CommVersion = CommVersion.Comm1;
                    context.AutoUpgrade = true;
                }

                // For URL hosts, an HTTP POST carrying the URL's path and query is sent over the
                // new link.
                if (conn != null && conn.DataLink.IsConnected && uri != null)
                {
                    CommClient.SendHttpPost(conn.DataLink, host, port, uri.PathAndQuery);
                }

                if (conn == null)
                {
                    client.Dispose();
                }

                return conn;
            }
            catch
            {
                client.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Enables/disables pulse messaging on the connection link
        /// </summary>
        /// <returns>
        /// true if the request is a CommContext, otherwise false
        /// </returns>
        public static bool EnablePeerPulse(this ICommConnection connection, bool enable = true)
        {
            // Only a CommContext is handled: the peer is told first, then both pulse flags are set
            // to the same value.
            if (connection is CommContext ctx)
            {
                CommInfoMsg msg = new CommInfoMsg {InfoType = CommInfoMsg.CommInfoType.EnablePeerPulse, EnablePulse = enable};
                connection.Send(msg);

                // we end up freezing the state in the connection link
                ctx.PeerPulseEnabled = ctx.PulseEnabled = enable;

                return true;
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool IsSecure(this IConnection connection)
        {
            // Secure means encrypted with no certificate chain status flags and no SSL policy
            // errors; any one failing gives false.
            return connection.IsEncrypted && connection.RemoteCertificateStatus == System.Security.Cryptography.X509Certificates.X509ChainStatusFlags.NoError && connection.SslError == System.Net.Security.SslPolicyErrors.None;
        }

        public static async Task TimeoutWait(this Task task, int timeoutMilliseconds, CancellationToken cancellationToken = default)
        {
            // Zero or negative means no time limit, so only the token can end the wait early.
            if (timeoutMilliseconds <= 0)
            {
                await (cancellationToken != default ? task.WithCancellation(cancellationToken) : task);
                return;
            }

            // The token cancels the Delay, so WhenAny returns; the next line then throws
            // OperationCanceledException. On timeout the original task is not cancelled and keeps
            // running.
            Task timeout = await (cancellationToken != default ? Task.WhenAny(task, Task.Delay(timeoutMilliseconds, cancellationToken)) : Task.WhenAny(task, Task.Delay(timeoutMilliseconds)));
            cancellationToken.ThrowIfCancellationRequested();

            if (timeout == task)
            {
                // The task is awaited again so its own exception or cancellation is propagated.
                await task;
                return;
            }

            throw new TimeoutException("Timed out waiting for operation to complete.");
        }

        /// <summary>
        /// Same rules as the non-generic overload, returning the task's result when it wins the
        /// race.
        /// </summary>
        public static async Task<T> TimeoutWait<T>(this Task<T> task, int timeoutMilliseconds, CancellationToken cancellationToken = default)
        {
            if (timeoutMilliseconds <= 0)
            {
                return await (cancellationToken != default ? task.WithCancellation(cancellationToken) : task);
            }

            Task timeout = await (cancellationToken != default ? Task.WhenAny(task, Task.Delay(timeoutMilliseconds, cancellationToken)) : Task.WhenAny(task, Task.Delay(timeoutMilliseconds)));
            cancellationToken.ThrowIfCancellationRequested();

            if (timeout == task)
            {
                return await task;
            }

            throw new TimeoutException("Timed out waiting for operation to complete.");
        }

        public static async Task WithCancellation(this Task task, CancellationToken cancellationToken)
        {
            // RunContinuationsAsynchronously keeps TrySetResult in the cancellation callback from
            // running the awaiting code inline on the cancelling thread.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            // The registration is disposed once the race ends, so the callback does not outlive
            // this call.
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>) s!).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            // Reached only when task finished first, or when the token was cancelled without the
            // throw above firing; awaiting surfaces its result or exception.
            await task;
        }

        public static async Task<T> WithCancellation<T>(this Task<T> task, CancellationToken cancellationToken)
        {
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (cancellationToken.Register(s => ((TaskCompletionSource<bool>) s!).TrySetResult(true), tcs))
            {
                if (task != await Task.WhenAny(task, tcs.Task))
                {
                    cancellationToken.ThrowIfCancellationRequested();
                }
            }

            return await task;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static CustomTaskAwaitable ConfigureTaskScheduler(this Task task, TaskScheduler taskScheduler)
        {
            return new CustomTaskAwaitable(task, taskScheduler);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static CustomTaskAwaitable<TResult> ConfigureTaskScheduler<TResult>(this Task<TResult> task, TaskScheduler? taskScheduler)
        {
            return new CustomTaskAwaitable<TResult>(task, taskScheduler);
        }

        internal static ValueTask SendAsync(this IConnection connection, PagedMemoryStream stream, CancellationToken cancellationToken)
        {
            // When the first buffer covers the whole stream it is sent as one segment; otherwise
            // the pages are sent as a sequence.
            stream.Position = 0;
            ArraySegment<byte> buffer = stream.GetCurrentBuffer(true);

            if (stream.Length == buffer.Count)
            {
                return connection.SendAsync(buffer, cancellationToken);
            }

            // Rewound so GetBuffers walks the pages from the start.
            stream.Position = 0;
            return connection.SendAsync(stream.GetBuffers(), cancellationToken);
        }

        internal static IEnumerable<ReadOnlyMemory<byte>> GetBuffers(this PagedMemoryStream stream)
        {
            byte[]? buffer = null;
            int offset = 0;
            int size = 0;
            // Stops at the first false or empty page; a null stream yields nothing. Iteration is
            // lazy, so pages are read while the connection enumerates them.
            while (stream?.GetBuffer(out buffer, out offset, out size) == true && size > 0)
            {
                yield return new ReadOnlyMemory<byte>(buffer, offset, size);
            }
        }

        [ExcludeFromCodeCoverage]
        public readonly struct CustomTaskAwaitable
        {
            private readonly CustomTaskAwaiter _awaitable;

            public CustomTaskAwaitable(Task task, TaskScheduler scheduler)
            {
                _awaitable = new CustomTaskAwaiter(task, scheduler);
            }

            public CustomTaskAwaiter GetAwaiter()
            {
                return _awaitable;
            }

            /// <summary>
            /// Blocks on an unfinished task and ignores Wait's AggregateException, then reports the
            /// task's state: cancelled becomes TaskCanceledException, and faulted rethrows only the
            /// first inner exception.
            /// </summary>
            internal static void ThrowIfFailed(Task task)
            {
                if (task.Status != TaskStatus.RanToCompletion)
                {
                    try
                    {
                        if (task.IsCompleted == false)
                        {
                            task.Wait();
                        }
                    }
                    catch
                    {
                        //ignore
                    }

                    if (task.Status != TaskStatus.RanToCompletion)
                    {
                        switch (task.Status)
                        {
                            case TaskStatus.Canceled:
                                throw new TaskCanceledException(task);
                            case TaskStatus.Faulted:
                                throw task.Exception!.InnerException!;
                            default:
                                throw new InvalidOperationException($@"Task {task.Id} is not complete");
                        }
                    }
                }
            }

            /// <summary>
            /// If the task has already completed, the await continues at once and GetResult runs on
            /// the current thread; otherwise OnCompleted queues the continuation on the scheduler,
            /// which runs whether the task succeeds, fails or is cancelled.
            /// </summary>
            public readonly struct CustomTaskAwaiter : System.Runtime.CompilerServices.INotifyCompletion
            {
                private readonly Task _task;
                private readonly TaskScheduler _scheduler;

                public CustomTaskAwaiter(Task task, TaskScheduler scheduler)
                {
                    _task = task;
                    _scheduler = scheduler;
                }

                public bool IsCompleted => _task.IsCompleted;

                public void OnCompleted(Action continuation) => _task.ContinueWith(t => continuation(), _scheduler);

                public void GetResult()
                {
                    ThrowIfFailed(_task);
                }
            }
        }

        [ExcludeFromCodeCoverage]
        public readonly struct CustomTaskAwaitable<TResult>
        {
            private readonly CustomTaskAwaiter _awaitable;

            public CustomTaskAwaitable(Task<TResult> task, TaskScheduler? scheduler)
            {
                _awaitable = new CustomTaskAwaiter(task, scheduler);
            }

            public CustomTaskAwaiter GetAwaiter()
            {
                return _awaitable;
            }

            public readonly struct CustomTaskAwaiter : System.Runtime.CompilerServices.INotifyCompletion
            {
                private readonly Task<TResult> _task;
                private readonly TaskScheduler? _scheduler;

                public CustomTaskAwaiter(Task<TResult> task, TaskScheduler? scheduler)
                {
                    _task = task;
                    _scheduler = scheduler;
                }

                public bool IsCompleted => _task.IsCompleted;

                public void OnCompleted(Action continuation) => _task.ContinueWith(t => continuation(), _scheduler!);

                public TResult GetResult()
                {
                    CustomTaskAwaitable.ThrowIfFailed(_task);
                    // Result is read only after ThrowIfFailed has confirmed successful completion,
                    // so it does not block or wrap exceptions.
                    return _task.Result;
                }
            }
        }
    }
}
