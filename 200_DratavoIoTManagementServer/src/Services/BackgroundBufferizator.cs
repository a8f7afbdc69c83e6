/*
 * Declares a factory that hands out typed buffers, each accepting one item or a sequence and tied
 * to a callback given read-only pages, a context factory and a token.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Hosting;
using Dratavo.IoT.ManagementServer.Database;
using System.Collections.Concurrent;
using System.Threading.Channels;

namespace Dratavo.IoT.ManagementServer.Services;

internal interface IBackgroundBufferBase
{
    Task ActivateAsync();
}

/// <summary>
/// The in modifier makes T contravariant, so a buffer of a base type can be used where a buffer of
/// a derived type is expected.
/// </summary>
public interface IBackgroundBuffer<in T>
{
    void Add(T item);

    void Add(IEnumerable<T> item);
}

public interface IBackgroundBufferizator : IDisposable
{
    /// <summary>
    /// pageSize defaults to 1000 when the caller omits it.
    /// </summary>
    IBackgroundBuffer<T> GetBackgroundBuffer<T>(Func<IReadOnlyList<T>, Func<ApplicationDbContext>, CancellationToken, Task> processorCallback, int pageSize = 1000);
}
