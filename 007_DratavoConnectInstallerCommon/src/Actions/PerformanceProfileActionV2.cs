/*
 * Applies a performance profile by opening a SQL Server connection and running the
 * SetPerformanceProfile stored procedure with the profile's name as its single parameter. It logs
 * once before the call and once after it succeeds.
 */
using Dratavo.Connect.Installer.Common.Configuration;
using System.Data;
using Serilog;
using Microsoft.Data.SqlClient;
using System.Data.SqlTypes;

namespace Dratavo.Connect.Installer.Common.Actions;

public class PerformanceProfileActionV2 : PerformanceProfileActionBase
{
  private static readonly ILogger Log = Serilog.Log.ForContext<PerformanceProfileActionV2>();
  private const string StoredProcedureName = "SetPerformanceProfile";

  public override async Task ApplyProfileAsync(string connectionString, PerformanceProfileType profile, CancellationToken ct = default)
  {
    Log.Information("Applying performance profile {Profile} via stored procedure (V2)", profile);

    // The connection and command are disposed asynchronously when the method exits, including when
    // the open or the execute throws or is cancelled.
    await using var connection = new SqlConnection(connectionString);
    await connection.OpenAsync(ct).ConfigureAwait(false);

    await using var cmd = new SqlCommand(StoredProcedureName, connection)
    {
      CommandType = CommandType.StoredProcedure
    };

    // ToString on the enum yields the member name rather than its numeric value, so the procedure
    // receives text in an NVARCHAR(64) parameter.
    cmd.Parameters.Add("@ProfileName", SqlDbType.NVarChar, 64).Value = profile.ToString();

    await cmd.ExecuteNonQueryAsync(ct).ConfigureAwait(false);
    Log.Information("Performance profile {Profile} applied successfully (V2)", profile);
  }
}
