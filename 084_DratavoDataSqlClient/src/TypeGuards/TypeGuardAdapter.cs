/*
 * Presents a guard for TIn as a guard for its base TOut by casting through object, which unboxes
 * value types. For example, TypeGuardAdapter<object, DateTime> unboxes to DateTime, calls the
 * inner guard, and boxes the result. A value of any other type throws InvalidCastException.
 */
using System;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    internal class TypeGuardAdapter<TOut, TIn> : ITypeGuard<TOut>
        where TIn : TOut
    {
        #region Fields

        private readonly ITypeGuard<TIn> _typeGuard;

        #endregion

        #region Constructor(s)

        public TypeGuardAdapter(ITypeGuard<TIn> typeGuard)
        {
            _typeGuard = typeGuard;
        }

        #endregion

        #region ITypeGuard

        public Exception ValidateInput(TOut value)
            => _typeGuard.ValidateInput((TIn)(object)value);

        public TOut TransformOutput(TOut value)
            => (TOut)(object)_typeGuard.TransformOutput((TIn)(object)value);

        #endregion
    }
}
