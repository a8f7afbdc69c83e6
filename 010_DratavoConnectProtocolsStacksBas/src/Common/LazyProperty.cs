using System;

namespace Dratavo.Connect.Common
{
    /// <summary>
    /// This class behaves like another wrapper class of <see cref="Lazy{T}"/> class.
    /// There are other classes which abstracts the object or values and assign those values after application has created all the necessary components.
    /// like we don't need to create connection string when application builds up first, and we will need it after application has started.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class LazyProperty<T>
    {
        #region Fields
        /// <summary>
        /// Replaced whenever Value is set, so IsValueCreated then reads true.
        /// </summary>
        private Lazy<T> _lazyValue;
        #endregion

        #region Constructors
        /// <summary>
        /// The factory runs at most once, on first read of Value, using Lazy&lt;T&gt;'s default
        /// thread-safe mode.
        /// </summary>
        public LazyProperty(Func<T> valueFactory)
        {
            _lazyValue = new Lazy<T>(valueFactory);
        }
        #endregion

        #region Properties
        public T Value
        {
            get => _lazyValue.Value;
            // Setting wraps the value in an already created Lazy, so the factory is never run
            // after that.
            set => _lazyValue = new Lazy<T>(value);
        }

        public bool IsValueCreated => _lazyValue.IsValueCreated;
        #endregion

        #region Operators
        /// <summary>
        /// Converting reads Value and runs the factory if it has not run yet; a null instance
        /// throws NullReferenceException.
        /// </summary>
        public static implicit operator T(LazyProperty<T> self) => self.Value;
        #endregion
    }
}
