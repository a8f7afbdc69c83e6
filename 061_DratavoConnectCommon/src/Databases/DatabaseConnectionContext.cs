using Microsoft.Data.SqlClient;

namespace Dratavo.Connect.Common.Databases;

/// <summary>
/// Context available at the data access layer/extension methods.
/// </summary>
/// <example>
/// using var context = dbProvider.GetCurrentConnectionContext();
///
/// context.Connection.QueryFirstOrDefaultAsync(sql);
/// </example>
public class DatabaseConnectionContext : IDisposable
{
    /// <summary>
    /// Owned by this context; set to null on dispose, so callers must check it before use after
    /// disposal.
    /// </summary>
    public SqlConnection? Connection { get; private set; }

    public DatabaseConnectionContext(SqlConnection connection)
    {
        Connection = connection;
    }

    public void Dispose()
    {
        // Null check makes repeated Dispose calls harmless; the connection is closed only once.
        if (Connection != null)
        {
            Connection.Dispose();
            Connection = null;
        }
    }
}
