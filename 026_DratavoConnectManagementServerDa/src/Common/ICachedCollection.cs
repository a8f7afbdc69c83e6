/*
 * Enumerable collection of reference-type items that can also be looked up by a nullable int key
 * and counted.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.ManagementServer.DataStructures.Common
{
    public interface ICachedCollection<T> : IEnumerable<T> where T : class
    {
        T this[int? key] { get; }

        int Count { get; }
    }
}
