/*
 * Enumerable collection of reference items with an indexer that takes a nullable int key, plus a
 * Count.
 */
using System.Collections.Generic;

namespace Dratavo.IoT.ManagementServer.DataStructures.Common
{
    public interface ICachedCollection<T> : IEnumerable<T> where T : class
    {
        T this[int? key] { get; }
        int Count { get; }
    }
}
