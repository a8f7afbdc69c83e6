/*
 * Mutable box whose value can be filled in after creation. A flag records whether Value was ever
 * assigned, and reading Value before that throws InvalidOperationException.
 */
using System;

namespace Dratavo.Data.SqlClient
{
    public class Ref<T>
    {
        #region Fields

        private bool _hasValue;

        private T _value;

        #endregion

        #region Constructor(s)

        public Ref()
        {
        }

        public Ref(T value)
        {
            Value = value;
        }

        #endregion

        #region Properties

        public T Value
        {
            get
            {
                if (_hasValue)
                {
                    return _value;
                }

                throw new InvalidOperationException("Value can not be obtained before command is executed");
            }
            set
            {
                _value = value;
                // The flag is set even when the value is null or default, so an explicit null
                // counts as a value.
                _hasValue = true;
            }
        }

        #endregion

        #region Operators

        /// <summary>
        /// Reads Value, so converting an unset Ref throws the same exception.
        /// </summary>
        public static implicit operator T(Ref<T> @ref) => @ref.Value;

        #endregion
    }
}
