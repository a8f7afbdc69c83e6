/*
 * Checks whether the current Windows account can reach SQL Server with a given connection string
 * by opening a connection and running a trivial scalar query. It then maps the outcome to a
 * ReturnCodes value. Progress messages go out only through the LogEvent event, so the caller
 * decides where they land; Program sends them to the console or to a log file.
 */
using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common.Services;

namespace Dratavo.Connect.SQLTest;

// Attempt to access the SQL Server given the connection string in Arg[0].
// Returns one of the ReturnCodes values.
// Call by running Dratavo.Connect.SQLTest.exe "<connection string>"
//   with the Current Windows domain account.
internal class DBTest
{
    public event LoggingEventHandler? LogEvent;
    public delegate void LoggingEventHandler(object sender, LoggingEventArgs e);

    public int DoTest( string connectionString )
    {
        try
        {
            string user = new CurrentWindowsIdentityService().GetUserName();
            Log("Checking user '" + user + "' access to SQL Server");

            // A second builder holds a masked copy, so the logged string hides the password while
            // the unmodified connectionString is still used to connect. For example,
            // "Server=x;User Id=u;Password=p" is logged with Password=*****.
            SqlConnectionStringBuilder safeBuilder = new SqlConnectionStringBuilder(connectionString);
            if (!string.IsNullOrEmpty(safeBuilder.Password))
            {
                safeBuilder.Password = "*****";
            }
            Log("Using Connection string '" + safeBuilder.ConnectionString + "'");

            SqlConnection conn = new SqlConnection(connectionString);
            conn.Open();
            Log("Connection opened. Performing query...");

            SqlCommand cmd = new SqlCommand("Select 1");
            cmd.Connection = conn;
            // The scalar result is discarded; reaching the next line is itself the proof that the
            // round trip worked.
            cmd.ExecuteScalar();

            // This will throw an exception if the command ran into an issue. Otherwise, we are done.
            Log("success");
            return ReturnCodes.CODE_SUCCESS;
        }
        catch (SqlException ex)
        {
            Log("exception " + ex.Message);
            // The error number is compared against the SQLHelper constants in order, and any
            // number that none of them matches falls through to CODE_FAIL_GENERAL.
            if (ex.Number == SQLHelper.sqlInvalidCredCode)
            {
                return ReturnCodes.CODE_FAIL_CREDS;
            }
            
            if(ex.Number == SQLHelper.sqlServerNotFound)
            {
                return ReturnCodes.CODE_FAIL_NETWORK;
            }
            if (ex.Number == SQLHelper.sqlInvalidCredDomainCode)
            {
                return ReturnCodes.CODE_FAIL_DOMAIN;
            }
            if (ex.Number == SQLHelper.sqlAccountDisabled)
            {
                return ReturnCodes.CODE_ACCOUNT_DISABLED;
            }

            return ReturnCodes.CODE_FAIL_GENERAL;
        }
        catch (Exception ex2)
        {
            Log("exception " + ex2.Message);
            return ReturnCodes.CODE_FAIL_GENERAL;
        }
    }

    private void Log(string message)
    {
        // With no subscriber attached, messages are silently dropped.
        LogEvent?.Invoke(this, new LoggingEventArgs(message));
    }
}

public class LoggingEventArgs : EventArgs
{
    public string Message { get; }

    public LoggingEventArgs( string message )
    {
        Message = message;
    }
}
