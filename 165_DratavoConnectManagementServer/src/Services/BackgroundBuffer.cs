/*
 * Queues items in memory and feeds them to a callback in pages on a single background reader loop.
 * Each page comes with a delegate that opens a new database context. Items can be added from any
 * thread. ActivateAsync drains them until the shared cancellation token fires.
 */
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database;
using System.Threading.Channels;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// Provider for background buffer activating.
/// </summary>
internal class BackgroundBuffer<T>(
    Func<IReadOnlyList<T>, Func<ApplicationDbContext>, CancellationToken, Task> processorCallback,
    CancellationToken cancellationToken,
    int pageSize,
    IMsDbContextFactory msDbContextFactory,
    ILogWrapper log)
    : IBackgroundBufferBase, IBackgroundBuffer<T>
{
    /// <summary>
    /// The channel is unbounded, so writes never wait. SingleReader holds because ActivateAsync is
    /// the only reader.
    /// </summary>
    private Channel<T> buffer = Channel.CreateUnbounded<T>(new UnboundedChannelOptions { SingleReader = true });

    private int pageSize = pageSize;
    private Func<IReadOnlyList<T>, Func<ApplicationDbContext>, CancellationToken, Task> processorCallback = processorCallback;
    private IMsDbContextFactory MsDbContextFactory { get; } = msDbContextFactory;
    private CancellationToken CancellationToken { get; } = cancellationToken;
    private ILogWrapper Log { get; } = log;

    /// <inheritdoc />
    public void Add(T item) => _ = buffer.Writer.TryWrite(item);

    /// <inheritdoc />
    public void Add(IEnumerable<T> items)
    {
        foreach (var item in items)
        {
            // Unlike the single-item Add, this overload throws if any item is refused. Items
            // written before that point stay queued.
            if (!buffer.Writer.TryWrite(item)) throw new Exception();
        }
    }

    public async Task ActivateAsync()
    {
        try
        {
            // Waits until at least one item is queued. Cancellation makes this wait throw, which
            // ends the loop through the outer catch.
            while (await buffer.Reader.WaitToReadAsync(CancellationToken).ConfigureAwait(false))
            {
                var itemsCount = 0;
                var page = new List<T>();
                // A page takes up to pageSize items that are already queued. For example, with a
                // page size of 1000, 2500 queued items go out as pages of 1000, 1000 and 500.
                while (itemsCount < pageSize && buffer.Reader.TryRead(out var listener) && !CancellationToken.IsCancellationRequested)
                {
                    itemsCount++;
                    page.Add(listener);
                }

                if (CancellationToken.IsCancellationRequested) break;

                try
                {
                    if (page.Any())
                    {
                        await processorCallback.Invoke(page, DbContextFacktoryProvider, CancellationToken).ConfigureAwait(false);
                    }
                }
                catch (Exception e)
                {
                    // A failing page is logged and dropped, and the loop moves on to the next
                    // page.
                    Log.Fatal($"Failed to process a page of data ({itemsCount} items) of type {typeof(T).Name}", e);
                }
            }
        }
        catch (Exception e)
        {
            Log.Fatal($"Buffer for type {typeof(T).Name} is stopped", e);
        }
    }

    /// <summary>
    /// Each call creates a new context from the factory, so a callback can open as many contexts as
    /// it needs.
    /// </summary>
    private ApplicationDbContext DbContextFacktoryProvider() => MsDbContextFactory.CreateNewApplicationDbContext();
}
