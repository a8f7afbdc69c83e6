using Dratavo.Connect.ManagementServer.Database;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Services;

/// <summary>
/// General implementation of producing buffers with items processed outside of the
/// transient application cycle
/// </summary>
public interface IBackgroundBuffer<T>
{
    /// <summary>
    /// Adds a single item to buffer
    /// </summary>
    void Add(T item);

    /// <summary>
    /// Adds enumerables to buffer
    /// </summary>
    void Add(IEnumerable<T> item);
}

/// <summary>
/// Defines a relationship between degenerate (one time only, possibly loosely coupled) application flows
/// and ones that are long lived and active during a service lifetime
/// </summary>
public interface IBackgroundBufferizator : IDisposable
{
    /// <summary>
    /// Each page of at most pageSize items, 1000 by default, goes to the callback with a factory
    /// for a fresh database context and a cancellation token.
    /// </summary>
    IBackgroundBuffer<T> GetBackgroundBuffer<T>(
        Func<IReadOnlyList<T>, Func<ApplicationDbContext>, CancellationToken, Task> processorCallback,
        int pageSize = 1000);
}
