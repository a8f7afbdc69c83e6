/*
 * A compiled predicate over a reference type, also disposable.
 */
using System;

namespace Dratavo.ExpressionFilters.Filter;

public interface ICompiledFilter<T> : IDisposable where T : class
{
    Func<T, bool> Filter { get; }
}
