/*
 * Registry of type guards keyed by exact type. Each registration stores the guard twice: as given,
 * for lookup by a static type, and as an ITypeGuard<object>, for lookup by a value's runtime type.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    internal sealed class TypeGuardContainer
    {
        #region Fields

        private readonly Dictionary<Type, TypeGuardEntry> _typeGuardsByValueType = new Dictionary<Type, TypeGuardEntry>();

        #endregion

        #region Methods

        public void Register<T>(ITypeGuard<T> typeGuard)
        {
            if (typeGuard == null)
            {
                throw new ArgumentNullException(nameof(typeGuard));
            }

            var typeGuardType = typeof(T);
            // This is an indexer assignment, so a second registration for the same T replaces the
            // first. A guard for object serves as its own object view, and any other T is wrapped
            // in an adapter that casts or unboxes to T.
            _typeGuardsByValueType[typeGuardType] = new TypeGuardEntry
            {
                GenericTypeGuard = typeGuard,
                ObjectTypeGuard = typeGuardType == typeof(object)
                    ? (ITypeGuard<object>)typeGuard
                    : new TypeGuardAdapter<object, T>(typeGuard)
            };
        }

        public ITypeGuard<T> GetTypeGuard<T>()
        {
            if (!_typeGuardsByValueType.TryGetValue(typeof(T), out var typeGuard))
            {
                return null;
            }

            return (ITypeGuard<T>)typeGuard.GenericTypeGuard;
        }

        public ITypeGuard<object> GetTypeGuard(object value)
        {
            // Matching uses GetType exactly: a derived type finds no guard registered for its
            // base, and a boxed int? arrives as int.
            if (value == null || !_typeGuardsByValueType.TryGetValue(value.GetType(), out var typeGuard))
            {
                return null;
            }

            return typeGuard.ObjectTypeGuard;
        }

        #endregion

        #region Helpers

        private sealed class TypeGuardEntry
        {
            #region Properties

            public object GenericTypeGuard { get; set; }

            public ITypeGuard<object> ObjectTypeGuard { get; set; }

            #endregion
        }

        #endregion
    }
}
