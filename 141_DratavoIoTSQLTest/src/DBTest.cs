/*
 * Checks whether a SQL Server connection string works for the current Windows account by opening a
 * connection and running a trivial query. It turns the outcome into one of the ReturnCodes values.
 * Progress text goes out through the LogEvent event rather than to a fixed sink, so each caller
 * picks where messages land: the console in interactive runs, a log file in service runs.
 */
using Microsoft.Data.SqlClient;
using System;
using System.Security.Principal;

namespace Dratavo.IoT.SQLTest
{
    /// <summary>
    /// Carries one progress message from DBTest to whatever handler is attached to its LogEvent.
    /// </summary>
    public class LoggingEventArgs : EventArgs
    {
        public string Message { get; }
        public LoggingEventArgs(string message)
        {
            Message = message;
        }
    }
    internal class DBTest
    {
        public event LoggingEventHandler LogEvent;
            
        public delegate void LoggingEventHandler (object sender, LoggingEventArgs e);
        public int DoTest(string connectionString)
        {
            try
            {
                //note - windows credentials currently expected, so no username lookup here.

                //Log for debug purposes, so we can tell which user was tested.
                string currentUser = WindowsIdentity.GetCurrent().Name;
                Log($"Checking user '{currentUser}' access to SQL Server");

                // The password is masked on a parsed copy, so the logged string hides it while the
                // unchanged connectionString is still what opens the connection.
                SqlConnectionStringBuilder logBuilder = new SqlConnectionStringBuilder(connectionString);
                if (!string.IsNullOrEmpty(logBuilder.Password))
                {
                    logBuilder.Password = "*****";
                }
                Log($"Using Connection string '{logBuilder.ConnectionString}'");

                SqlConnection connection = new SqlConnection(connectionString);
                connection.Open();
                Log("Connection opened. Performing query...");

                // Select 1 needs no tables, so success shows only that the login and server access
                // work.
                SqlCommand command = new SqlCommand("Select 1", connection);
                command.ExecuteScalar();
                Log("success");
            }
            catch(SqlException e)
            {
                Log($"exception {e.Message}");
                // Known SQL error numbers map to specific codes; any other SqlException, and any
                // non-SQL exception in the next handler, yields CODE_FAIL_GENERAL (2).
                if (e.Number == Common.SQLHelper.sqlInvalidCredCode)
                {
                    return ReturnCodes.CODE_FAIL_CREDS;
                }
                if (e.Number == Common.SQLHelper.sqlServerNotFound)
                {
                    return ReturnCodes.CODE_FAIL_NETWORK;
                }
                if (e.Number == Common.SQLHelper.sqlInvalidCredDomainCode)
                {
                    return ReturnCodes.CODE_FAIL_DOMAIN;
                }

                if (e.Number == Common.SQLHelper.sqlAccountDisabled)
                {
                    return ReturnCodes.CODE_ACCOUNT_DISABLED;
                }
                return ReturnCodes.CODE_FAIL_GENERAL;
            }
            catch (Exception ex)
            {
                Log($"exception {ex.Message}");
                return ReturnCodes.CODE_FAIL_GENERAL;
            }
            return ReturnCodes.CODE_SUCCESS;
        }
        private void Log(string message)
        {
            // With no subscriber attached, messages are dropped without error.
            LogEvent?.Invoke(this, new LoggingEventArgs(message));
        }
    }
}
