#region Using

using System;
using System.Collections;
using System.Collections.Generic;

#endregion

namespace Dratavo.DependencyInjection
{
    /// <summary>
    ///     Represents an abstract base class for restricted collection implementations, aimed for use via the concrete
    ///     classes (like <see cref="AbstractRestrictedList{T}" /> by calling code.
    ///     Implements nothing, all methods throw <see cref="InvalidOperationException" />.
    /// </summary>
    public abstract class AbstractRestrictedCollection<T> : ICollection<T>
    {
        /// <summary>
        /// Every member is virtual and throws by default, so a subclass supports only the
        /// operations it overrides; anything else fails loudly instead of silently doing nothing.
        /// </summary>
        public virtual IEnumerator<T> GetEnumerator()
        {
            throw new InvalidOperationException();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public virtual void Add(T item)
        {
            throw new InvalidOperationException();
        }

        public virtual void Clear()
        {
            throw new InvalidOperationException();
        }

        public virtual bool Contains(T item)
        {
            throw new InvalidOperationException();
        }

        public virtual void CopyTo(T[] array, int arrayIndex)
        {
            throw new InvalidOperationException();
        }

        public virtual bool Remove(T item)
        {
            throw new InvalidOperationException();
        }

        /// <summary>
        /// Count reports zero rather than throwing, so code that only checks the size still runs
        /// against a subclass that overrides nothing.
        /// </summary>
        public virtual int Count => 0;
        /// <summary>
        /// Unlike Count, IsReadOnly throws unless overridden, so callers probing it before writing
        /// will fail on a bare subclass.
        /// </summary>
        public virtual bool IsReadOnly => throw new InvalidOperationException();
    }
}
