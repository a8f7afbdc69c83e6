/*
 * Public surface for building a command's parameters. Input overloads take a value and fix its
 * SqlDbType from the .NET type, and the nullable overloads accept null. Output overloads give the
 * caller a Ref<T> back through out; reading its Value throws until something sets it. Generic
 * overloads let the caller name the SqlDbType and, optionally, a size. The last method takes the
 * direction and an existing Ref<T> directly.
 */
using System;
using System.Data;

namespace Dratavo.Data.SqlClient
{
    public interface IParameterCollection
    {
        #region Input Parameters

        void Add(string parameterName, long value);

        void Add(string parameterName, long? value);

        void Add(string parameterName, int value);

        void Add(string parameterName, int? value);

        void Add(string parameterName, short value);

        void Add(string parameterName, short? value);

        void Add(string parameterName, byte value);

        void Add(string parameterName, byte? value);

        void Add(string parameterName, bool value);

        void Add(string parameterName, bool? value);

        void Add(string parameterName, decimal value);

        void Add(string parameterName, decimal? value);

        void Add(string parameterName, double value);

        void Add(string parameterName, double? value);

        void Add(string parameterName, float value);

        void Add(string parameterName, float? value);

        /// <summary>
        /// The string, byte[] and DateTime overloads carry no fixed SqlDbType; the implementation
        /// draws their allowed types from its options.
        /// </summary>
        void Add(string parameterName, string value);

        void Add(string parameterName, Guid value);

        void Add(string parameterName, Guid? value);

        void Add(string parameterName, DateTime value);

        void Add(string parameterName, DateTime? value);

        void Add(string parameterName, DateTimeOffset value);

        void Add(string parameterName, DateTimeOffset? value);

        void Add(string parameterName, byte[] value);

        /// <summary>
        /// Use these when a .NET type has no dedicated overload or needs a different SqlDbType; the
        /// second form also sets a size.
        /// </summary>
        void Add<T>(string parameterName, T value, SqlDbType sqlDbType);

        void Add<T>(string parameterName, T value, SqlDbType sqlDbType, int size);

        #endregion

        #region Output Parameters

        /// <summary>
        /// Keep the out variable: the Ref&lt;T&gt; assigned here is the same object stored in the
        /// parameter, so its Value shows whatever is written to it later.
        /// </summary>
        void Add(string parameterName, out Ref<long> value);

        void Add(string parameterName, out Ref<long?> value);

        void Add(string parameterName, out Ref<int> value);

        void Add(string parameterName, out Ref<int?> value);

        void Add(string parameterName, out Ref<short> value);

        void Add(string parameterName, out Ref<short?> value);

        void Add(string parameterName, out Ref<byte> value);

        void Add(string parameterName, out Ref<byte?> value);

        void Add(string parameterName, out Ref<bool> value);

        void Add(string parameterName, out Ref<bool?> value);

        void Add(string parameterName, out Ref<decimal> value);

        void Add(string parameterName, out Ref<decimal?> value);

        void Add(string parameterName, out Ref<double> value);

        void Add(string parameterName, out Ref<double?> value);

        void Add(string parameterName, out Ref<float> value);

        void Add(string parameterName, out Ref<float?> value);

        void Add(string parameterName, out Ref<string> value);

        void Add(string parameterName, out Ref<Guid> value);

        void Add(string parameterName, out Ref<Guid?> value);

        void Add(string parameterName, out Ref<DateTime> value);

        void Add(string parameterName, out Ref<DateTime?> value);

        void Add(string parameterName, out Ref<DateTimeOffset> value);

        void Add(string parameterName, out Ref<DateTimeOffset?> value);

        void Add(string parameterName, out Ref<byte[]> value);

        void Add<T>(string parameterName, out Ref<T> value, SqlDbType sqlDbType);

        void Add<T>(string parameterName, out Ref<T> value, SqlDbType sqlDbType, int size);

        #endregion

        #region Other Methods

        /// <summary>
        /// Unlike the out overloads, this takes a Ref&lt;T&gt; from the caller, so a Ref that
        /// already holds a value can be registered with any ParameterDirection.
        /// </summary>
        void Add<T>(ParameterDirection direction, string parameterName, Ref<T> value, SqlDbType sqlDbType, int size);

        #endregion
    }
}
