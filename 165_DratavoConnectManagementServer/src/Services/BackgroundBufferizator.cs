/*
 * Keeps one background buffer per element type. Every buffer shares one cancellation source, which
 * Dispose triggers to stop them all.
 */
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using Dratavo.Connect.ManagementServer.Services;
using System.Collections.Concurrent;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Provider for background buffer activating.
/// </summary>
public class BackgroundBufferizator : IBackgroundBufferizator, IDisposable
{
    public const int DefaultPageSize = 1000;

    /// <summary>
    /// Keyed by element type. The callback and page size given on the first request for a type stay
    /// in use, and later requests for that type get the existing buffer whatever they pass.
    /// </summary>
    private ConcurrentDictionary<Type, IBackgroundBufferBase> Buffers = new();
    private CancellationTokenSource cancellationTokenSource = new();
    private static ILogWrapper Log = GlobalLogManager.CreateLogWrapper<BackgroundBufferizator>();
    private bool disposed;

    private IMsDbContextFactory MsDbContextFactory { get; }

    /// <summary>
    /// CTOR.
    /// </summary>
    public BackgroundBufferizator(IMsDbContextFactory dbFactory)
    {
        MsDbContextFactory = dbFactory;
    }

    /// <inheritdoc />
    public IBackgroundBuffer<T> GetBackgroundBuffer<T>(Func<IReadOnlyList<T>, Func<ApplicationDbContext>, CancellationToken, Task> processorCallback, int pageSize = DefaultPageSize)
    {
        BackgroundBuffer<T> bufferObj;

        var type = typeof(T);
        if (!Buffers.TryGetValue(type, out var bufferObjInterface))
        {
            // A page size of zero or less falls back to 1000.
            pageSize = (pageSize <= 0) ? DefaultPageSize : pageSize;

            bufferObj = new BackgroundBuffer<T>(processorCallback, cancellationTokenSource.Token, pageSize, MsDbContextFactory, Log);

            //Do not activate if already added
            if (Buffers.TryAdd(type, bufferObj)) bufferObj.ActivateAsync();
            else bufferObj = (BackgroundBuffer<T>)Buffers[type];
        }
        else
        {
            bufferObj = (BackgroundBuffer<T>)bufferObjInterface;
        }

        return bufferObj;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // A second Dispose returns at once, so the token is cancelled only once.
        if (disposed) return;
        disposed = true;

        try
        {
            // Cancelling the shared token stops the read loop of every buffer this instance
            // created.
            cancellationTokenSource.Cancel();
        }
        catch (Exception e)
        {
            Log.Error("Failed to dispose BackgroundBufferizator", e);
        }
    }
}
