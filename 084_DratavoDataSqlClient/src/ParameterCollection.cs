/*
 * Collects a command's parameters in the order they are added. Every public Add funnels into one
 * private Add that appends a Parameter<T>. Input overloads wrap the value in a Ref<T> that is
 * already set. Output overloads create an unset Ref<T>, hand it to the caller through out, and
 * register that same instance. Most overloads pin one SqlDbType, while string, DateTime and byte[]
 * take their allowed types from the Options given at construction.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Data.SqlClient
{
    internal class ParameterCollection : IParameterCollection, IEnumerable<IParameter>
    {
        #region Fields

        /// <summary>
        /// This is a List, so enumeration follows insertion order. Names are not checked, so adding
        /// the same name twice stores two entries.
        /// </summary>
        private readonly IList<IParameter> _parameters = new List<IParameter>();

        private readonly Options _options;

        #endregion

        #region Constructor(s)

        public ParameterCollection(Options options)
        {
            // Null is rejected here, so the Add overloads can read _options without checking it.
            _options = options ?? throw new ArgumentNullException(nameof(options));
        }

        #endregion

        #region Methods

        public void Add(string parameterName, long value) => Add(parameterName, value, SqlDbType.BigInt);

        public void Add(string parameterName, long? value) => Add(parameterName, value, SqlDbType.BigInt);

        public void Add(string parameterName, int value) => Add(parameterName, value, SqlDbType.Int);

        public void Add(string parameterName, int? value) => Add(parameterName, value, SqlDbType.Int);

        public void Add(string parameterName, short value) => Add(parameterName, value, SqlDbType.SmallInt);

        public void Add(string parameterName, short? value) => Add(parameterName, value, SqlDbType.SmallInt);

        public void Add(string parameterName, byte value) => Add(parameterName, value, SqlDbType.TinyInt);

        public void Add(string parameterName, byte? value) => Add(parameterName, value, SqlDbType.TinyInt);

        public void Add(string parameterName, bool value) => Add(parameterName, value, SqlDbType.Bit);

        public void Add(string parameterName, bool? value) => Add(parameterName, value, SqlDbType.Bit);

        public void Add(string parameterName, decimal value) => Add(parameterName, value, SqlDbType.Decimal);

        public void Add(string parameterName, decimal? value) => Add(parameterName, value, SqlDbType.Decimal);

        public void Add(string parameterName, double value) => Add(parameterName, value, SqlDbType.Float);

        public void Add(string parameterName, double? value) => Add(parameterName, value, SqlDbType.Float);

        public void Add(string parameterName, float value) => Add(parameterName, value, SqlDbType.Real);

        public void Add(string parameterName, float? value) => Add(parameterName, value, SqlDbType.Real);

        /// <summary>
        /// There is no single SqlDbType here: the allowed types come from the options. The value is
        /// wrapped before the call, and the private helper defaults size to -1.
        /// </summary>
        public void Add(string parameterName, string value) => Add(parameterName, new Ref<string>(value), _options.ValidStringSqlDbTypes);

        public void Add(string parameterName, Guid value) => Add(parameterName, value, SqlDbType.UniqueIdentifier);

        public void Add(string parameterName, Guid? value) => Add(parameterName, value, SqlDbType.UniqueIdentifier);

        /// <summary>
        /// DateTime and DateTime? share the options' DateTime type list, while DateTimeOffset below
        /// is pinned to SqlDbType.DateTimeOffset.
        /// </summary>
        public void Add(string parameterName, DateTime value) => Add(parameterName, new Ref<DateTime>(value), _options.ValidDateTimeSqlDbTypes);

        public void Add(string parameterName, DateTime? value) => Add(parameterName, new Ref<DateTime?>(value), _options.ValidDateTimeSqlDbTypes);

        public void Add(string parameterName, DateTimeOffset value) => Add(parameterName, value, SqlDbType.DateTimeOffset);

        public void Add(string parameterName, DateTimeOffset? value) => Add(parameterName, value, SqlDbType.DateTimeOffset);

        public void Add(string parameterName, byte[] value) => Add(parameterName, new Ref<byte[]>(value), _options.ValidByteArraySqlDbTypes);

        /// <summary>
        /// -1 is the size used whenever the caller gives none, matching the helpers' default.
        /// </summary>
        public void Add<T>(string parameterName, T value, SqlDbType sqlDbType) => Add(parameterName, value, sqlDbType, -1);

        /// <summary>
        /// Wraps the single type in a one-element array, because the helpers take a list of allowed
        /// types.
        /// </summary>
        public void Add<T>(string parameterName, T value, SqlDbType sqlDbType, int size) => Add(parameterName, new Ref<T>(value), new[] { sqlDbType }, size);

        /// <summary>
        /// Output overloads mirror the input ones. The out argument is threaded down to the helper,
        /// which creates the Ref&lt;T&gt; the caller receives.
        /// </summary>
        public void Add(string parameterName, out Ref<long> value) => Add(parameterName, out value, SqlDbType.BigInt);

        public void Add(string parameterName, out Ref<long?> value) => Add(parameterName, out value, SqlDbType.BigInt);

        public void Add(string parameterName, out Ref<int> value) => Add(parameterName, out value, SqlDbType.Int);

        public void Add(string parameterName, out Ref<int?> value) => Add(parameterName, out value, SqlDbType.Int);

        public void Add(string parameterName, out Ref<short> value) => Add(parameterName, out value, SqlDbType.SmallInt);

        public void Add(string parameterName, out Ref<short?> value) => Add(parameterName, out value, SqlDbType.SmallInt);

        public void Add(string parameterName, out Ref<byte> value) => Add(parameterName, out value, SqlDbType.TinyInt);

        public void Add(string parameterName, out Ref<byte?> value) => Add(parameterName, out value, SqlDbType.TinyInt);

        public void Add(string parameterName, out Ref<bool> value) => Add(parameterName, out value, SqlDbType.Bit);

        public void Add(string parameterName, out Ref<bool?> value) => Add(parameterName, out value, SqlDbType.Bit);

        public void Add(string parameterName, out Ref<decimal> value) => Add(parameterName, out value, SqlDbType.Decimal);

        public void Add(string parameterName, out Ref<decimal?> value) => Add(parameterName, out value, SqlDbType.Decimal);

        public void Add(string parameterName, out Ref<double> value) => Add(parameterName, out value, SqlDbType.Float);

        public void Add(string parameterName, out Ref<double?> value) => Add(parameterName, out value, SqlDbType.Float);

        public void Add(string parameterName, out Ref<float> value) => Add(parameterName, out value, SqlDbType.Real);

        public void Add(string parameterName, out Ref<float?> value) => Add(parameterName, out value, SqlDbType.Real);

        /// <summary>
        /// As with inputs, string, DateTime and byte[] outputs take their type lists from the
        /// options.
        /// </summary>
        public void Add(string parameterName, out Ref<string> value) => Add(parameterName, out value, _options.ValidStringSqlDbTypes);

        public void Add(string parameterName, out Ref<Guid> value) => Add(parameterName, out value, SqlDbType.UniqueIdentifier);

        public void Add(string parameterName, out Ref<Guid?> value) => Add(parameterName, out value, SqlDbType.UniqueIdentifier);

        public void Add(string parameterName, out Ref<DateTime> value) => Add(parameterName, out value, _options.ValidDateTimeSqlDbTypes);

        public void Add(string parameterName, out Ref<DateTime?> value) => Add(parameterName, out value, _options.ValidDateTimeSqlDbTypes);

        public void Add(string parameterName, out Ref<DateTimeOffset> value) => Add(parameterName, out value, SqlDbType.DateTimeOffset);

        public void Add(string parameterName, out Ref<DateTimeOffset?> value) => Add(parameterName, out value, SqlDbType.DateTimeOffset);

        public void Add(string parameterName, out Ref<byte[]> value) => Add(parameterName, out value, _options.ValidByteArraySqlDbTypes);

        public void Add<T>(string parameterName, out Ref<T> value, SqlDbType sqlDbType) => Add(parameterName, out value, sqlDbType, -1);

        public void Add<T>(string parameterName, out Ref<T> value, SqlDbType sqlDbType, int size) => Add(parameterName, out value, new[] { sqlDbType }, size);

        /// <summary>
        /// The caller's Ref&lt;T&gt; is passed on as given and no new Ref is made here, so its
        /// current state, set or unset, goes with the parameter.
        /// </summary>
        public void Add<T>(ParameterDirection direction, string parameterName, Ref<T> value, SqlDbType sqlDbType, int size) => Add(direction, parameterName, value, new[] { sqlDbType }, size);

        public IEnumerator<IParameter> GetEnumerator() => _parameters.GetEnumerator();

        #endregion

        #region IEnumerable Members

        /// <summary>
        /// The generic and non-generic enumerators both return the list's enumerator, so both walk
        /// the same order.
        /// </summary>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _parameters.GetEnumerator();

        #endregion

        #region Helpers

        /// <summary>
        /// The Ref already holds the value, so the parameter is registered with Input direction.
        /// </summary>
        private void Add<T>(string parameterName, Ref<T> value, IEnumerable<SqlDbType> validSqlDbTypes, int size = -1)
        {
            Add(ParameterDirection.Input, parameterName, value, validSqlDbTypes, size);
        }

        private void Add<T>(string parameterName, out Ref<T> value, IEnumerable<SqlDbType> validSqlDbTypes, int size = -1)
        {
            // The Ref must exist before registration so that the caller and the stored parameter
            // hold the same instance. It stays unset, so reading Value throws until something
            // assigns it.
            value = new Ref<T>();

            Add(ParameterDirection.Output, parameterName, value, validSqlDbTypes, size);
        }

        /// <summary>
        /// This is the only place a Parameter&lt;T&gt; is built. Direction, name, Ref, type list
        /// and size pass through unchanged.
        /// </summary>
        private void Add<T>(ParameterDirection direction, string parameterName, Ref<T> value, IEnumerable<SqlDbType> validSqlDbTypes, int size)
        {
            _parameters.Add(new Parameter<T>(direction, parameterName, value, validSqlDbTypes, size));
        }

        #endregion
    }
}
