/*
 * Internal view of one parameter: its direction, its name, a settable value, the SqlDbType values
 * allowed for it, and its size.
 */
using System.Collections.Generic;
using System.Data;

namespace Dratavo.Data.SqlClient
{
    internal interface IParameter
    {
        #region Properties

        ParameterDirection Direction { get; }

        string ParameterName { get; }

        object Value { get; set; }

        IEnumerable<SqlDbType> ValidSqlDbTypes { get; }

        int Size { get; }

        #endregion
    }
}
