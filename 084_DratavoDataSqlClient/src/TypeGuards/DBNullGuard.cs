/*
 * Always rejects DBNull as input by returning an exception, and maps any DBNull output to null.
 */
using System;

namespace Dratavo.Data.SqlClient.TypeGuards
{
    public class DBNullGuard : ITypeGuard<DBNull>
    {
        #region ITypeGuard

        public Exception ValidateInput(DBNull value) => new InvalidOperationException("DBNull is prohibited, use null instead.");

        public DBNull TransformOutput(DBNull value) => null;

        #endregion
    }
}
