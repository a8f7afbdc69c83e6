#region Using

using System;
using System.Collections.Generic;

#endregion

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Represents an abstract base class for restricted list implementations, aimed for use via the concrete
    ///     classes (like <see cref="AbstractServiceCollection" />) by calling code.
    ///     Implements nothing, all methods throw <see cref="InvalidOperationException" />.
    /// </summary>
    public abstract class AbstractRestrictedList<T> : AbstractRestrictedCollection<T>, IList<T>
    {
        /// <summary>
        /// Index-based access throws by default; a subclass backed by something other than an
        /// ordered store can leave these unsupported.
        /// </summary>
        public virtual T this[int index]
        {
            get => throw new InvalidOperationException();
            set => throw new InvalidOperationException();
        }

        public virtual int IndexOf(T item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Insert and RemoveAt are separate from Add and Remove, so overriding Add alone still
        /// leaves positional edits rejected.
        /// </summary>
        public virtual void Insert(int index, T item)
        {
            throw new InvalidOperationException();
        }

        public virtual void RemoveAt(int index)
        {
            throw new InvalidOperationException();
        }
    }
}
