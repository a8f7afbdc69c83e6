/*
 * Wraps another data reader. Navigation, metadata, null checks and buffer reads pass straight
 * through, while values from the getters and indexers go through the TransformOutput of a
 * registered type guard. Typed getters such as GetInt32 look the guard up by their static return
 * type. GetValue, GetValues and the indexers look it up by the runtime type of the value they got.
 * With no matching guard, the value comes back unchanged; with a DateTimeGuard registered, for
 * example, GetDateTime and GetValue on a datetime column both return Kind Utc.
 */
using System;
using System.Data;
using Dratavo.Data.SqlClient.TypeGuards;

namespace Dratavo.Data.SqlClient
{
    internal sealed class TransformingDataReader : IDataReader
    {
        #region Fields

        private readonly IDataReader _dataReader;

        private readonly TypeGuardContainer _typeGuardContainer;

        #endregion

        #region Constructor(s)

        public TransformingDataReader(IDataReader dataReader, TypeGuardContainer typeGuardContainer)
        {
            _dataReader = dataReader ?? throw new ArgumentNullException(nameof(dataReader));
            _typeGuardContainer = typeGuardContainer ?? throw new ArgumentNullException(nameof(typeGuardContainer));
        }

        #endregion

        #region IDataReader Members

        #region Properties

        public int Depth => _dataReader.Depth;

        public bool IsClosed => _dataReader.IsClosed;

        public int RecordsAffected => _dataReader.RecordsAffected;

        #endregion

        #region Methods

        public void Close() => _dataReader.Close();

        public DataTable GetSchemaTable() => _dataReader.GetSchemaTable();

        public bool NextResult() => _dataReader.NextResult();

        public bool Read() => _dataReader.Read();

        #endregion

        #endregion

        #region IDataRecord Members

        #region Properties

        public int FieldCount => _dataReader.FieldCount;

        /// <summary>
        /// The indexers return object, so the object overload of TransformOutput runs and picks the
        /// guard by runtime type. With a DBNullGuard registered, a DBNull comes back as null.
        /// </summary>
        public object this[int i] => TransformOutput(_dataReader[i]);

        public object this[string name] => TransformOutput(_dataReader[name]);

        #endregion

        #region Methods

        public IDataReader GetData(int i) => _dataReader.GetData(i);

        public string GetDataTypeName(int i) => _dataReader.GetDataTypeName(i);

        public Type GetFieldType(int i) => _dataReader.GetFieldType(i);

        public string GetName(int i) => _dataReader.GetName(i);

        public int GetOrdinal(string name) => _dataReader.GetOrdinal(name);

        public bool IsDBNull(int i) => _dataReader.IsDBNull(i);

        /// <summary>
        /// Each typed getter binds to the generic TransformOutput with T fixed by its return type;
        /// for example, GetBoolean consults the guard registered for bool.
        /// </summary>
        public bool GetBoolean(int i) => TransformOutput(_dataReader.GetBoolean(i));

        public byte GetByte(int i) => TransformOutput(_dataReader.GetByte(i));

        /// <summary>
        /// Buffer reads copy raw data and skip every guard.
        /// </summary>
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length)
        {
            return _dataReader.GetBytes(i, fieldOffset, buffer, bufferoffset, length);
        }

        public char GetChar(int i) => TransformOutput(_dataReader.GetChar(i));

        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length)
        {
            return _dataReader.GetChars(i, fieldoffset, buffer, bufferoffset, length);
        }

        public DateTime GetDateTime(int i) => TransformOutput(_dataReader.GetDateTime(i));

        public decimal GetDecimal(int i) => TransformOutput(_dataReader.GetDecimal(i));

        public double GetDouble(int i) => TransformOutput(_dataReader.GetDouble(i));

        public float GetFloat(int i) => TransformOutput(_dataReader.GetFloat(i));

        public Guid GetGuid(int i) => TransformOutput(_dataReader.GetGuid(i));

        public short GetInt16(int i) => TransformOutput(_dataReader.GetInt16(i));

        public int GetInt32(int i) => TransformOutput(_dataReader.GetInt32(i));

        public long GetInt64(int i) => TransformOutput(_dataReader.GetInt64(i));

        public string GetString(int i)
        {
            // On a null column, the inner GetString is skipped and null is returned only if the
            // DBNull guard maps DBNull.Value to null. Without such a guard, the inner GetString is
            // called even on a null column. A non-null string goes through any guard registered
            // for string.
            return _dataReader.IsDBNull(i) && TransformOutput(DBNull.Value) == null
                ? null
                : TransformOutput(_dataReader.GetString(i));
        }

        public object GetValue(int i) => TransformOutput(_dataReader.GetValue(i));

        public int GetValues(object[] values)
        {
            // Only the first count slots reported by the inner reader are transformed, in place
            // and by runtime type, so DBNull entries become null when a DBNullGuard is registered.
            int count = _dataReader.GetValues(values);

            for (int i = 0; i < count; i++)
            {
                values[i] = TransformOutput(values[i]);
            }

            return count;
        }

        #endregion

        #endregion

        #region Dispose

        public void Dispose() => _dataReader.Dispose();

        #endregion

        #region Helpers

        private T TransformOutput<T>(T value)
        {
            // Looks the guard up by the static type T; with no guard for T, the value is returned
            // as is.
            var typeGuard = _typeGuardContainer.GetTypeGuard<T>();
            if (typeGuard == null)
            {
                return value;
            }

            return typeGuard.TransformOutput(value);
        }

        private object TransformOutput(object value)
        {
            // Looks the guard up by the value's runtime type. A null value or an unregistered type
            // comes back untouched.
            var typeGuard = _typeGuardContainer.GetTypeGuard(value);
            if (typeGuard == null)
            {
                return value;
            }

            return typeGuard.TransformOutput(value);
        }

        #endregion
    }
}
