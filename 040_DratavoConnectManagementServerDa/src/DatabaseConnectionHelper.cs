using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Data.SqlClient;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.ManagementServer.Database.DeviceTypeDefinition;
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace Dratavo.Connect.ManagementServer.Database
{
    /// <summary>
    /// Startup checks that databases are reachable, plus helpers for reaching the SQL Server
    /// objects behind an EF Core facade.
    /// </summary>
    public static class DatabaseConnectionHelper
    {
        /// <summary>
        /// The caller supplies two connection strings: one to connect with and one that is safe to
        /// write to logs.
        /// </summary>
        public static bool IsSqlMainDatabaseAvailable(string connectionStringUseable, string connectionStringLoggable,
            int retryTimeMs, out string productVersion)
        {
            // Opened read-only; the context is shared by every retry attempt and disposed when
            // this method returns.
            using var context = new DbContextFactory(connectionStringUseable, true).CreateNewApplicationDbContext();
            var version = string.Empty;
            var isAvailable = IsEntityFrameworkDatabaseAvailable(context, connectionStringLoggable, _ =>
            {
                var productInfoExists = context.Exists();
                if (productInfoExists)
                {
                    // Loads every ProductInformation row; only the first supplies the reported
                    // version.
                    var productInfos = context.ProductInformation.ToList();

                    Log.Information("Database at {ConnectionStringLoggable} connection succeeded.", connectionStringLoggable);

                    if (productInfos.Count > 0)
                    {
                        version = productInfos[0].ProductVersion;
                        Log.Information("Connect version {ProductVersion}.{GitHash}", productInfos[0].ProductVersion, productInfos[0].GitHash);
                    }
                    else
                    {
                        Log.Warning("ProductInformation table not found.");
                    }
                    return true;
                }

                Log.Warning("Database at {ConnectionStringLoggable} does not exist", connectionStringLoggable);
                return false;
            }, retryTimeMs);
            // Stays empty when the database is missing or has no ProductInformation rows.
            productVersion = version;
            return isAvailable;
        }

        public static bool IsSqlDtdDatabaseAvailable(string connectionStringUseable, string connectionStringLoggable,
            int retryTimeMs)
        {
            using var context = new DtdDbContextFactory(connectionStringUseable).CreateNewDtdDbContext();
            return IsEntityFrameworkDatabaseAvailable(context, connectionStringLoggable, _ =>
            {
                var dbExists = context.Exists();
                if (dbExists)
                {
                    // Comparing id with a value is more reliable than checking for count of rows since it's possible all rows got deleted and the db was initialized again and overwrote the UUIDs.
                    var dtdPackages = context.DtdPackages.Where(x => x.Id == 1).Select(x => x.Id).ToList();

                    Log.Information("Database at {ConnectionStringLoggable} connection succeeded", connectionStringLoggable);
                    return true;
                }

                Log.Warning("Database at {ConnectionStringLoggable} does not exist", connectionStringLoggable);
                return false;

            }, retryTimeMs);
        }

        /// <summary>
        /// Makes a single attempt with no retries; any exception is logged and reported as false.
        /// </summary>
        public static async ValueTask<bool> IsSqlDatabaseAvailableAsync(string connectionStringUseable, string connectionStringLoggable, bool isEfBased)
        {
            try
            {
                //As InstallerDatabase and AuditDatabase is EF Core database, we can use EF Core migration to check the availability of database.
                //As DtdDatabase is sql database and custom migration is ran first for this and later EF Core migration are ran so it returns EF Core records
                //that's why we are not using custom migration for this.
                //in production we are using custom migration for other sql database, that's why we are using custom migration here.
                if (isEfBased)
                {
                    await SQLHelper.GetLatestEfCoreMigrationRecordAsync(connectionStringUseable);
                }
                else
                {
                    await SQLHelper.GetLatestCustomMigrationRecordAsync(connectionStringUseable);
                }

            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to connect to Database at {ConnectionStringLoggable}", connectionStringLoggable);
                return false;
            }

            return true;
        }

        public static SqlConnection Connection(this DatabaseFacade dbFacade) =>
            (SqlConnection) dbFacade.GetDbConnection();

        /// <summary>
        /// Returns null when no transaction is active on the facade.
        /// </summary>
        public static SqlTransaction Transaction(this DatabaseFacade dbFacade) =>
            (SqlTransaction) dbFacade.CurrentTransaction?.GetDbTransaction();

        /// <summary>
        /// Retries verifyDatabaseAction every 2 seconds until it succeeds, retryTimeMs has passed,
        /// or a known unrecoverable error occurs.
        /// </summary>
        private static bool IsEntityFrameworkDatabaseAvailable(DbContext context, string connectionStringLoggable,
            Func<DbContext, bool> verifyDatabaseAction, int retryTimeMs)
        {
            var sw = new Stopwatch();
            sw.Start();
            try
            {
                var executionResult = Retry.DoUntil(
                    () =>
                    {
                        return verifyDatabaseAction(context);
                    },
                    TimeSpan.FromSeconds(DatabaseConnectionRetryIntervalSec),
                    (result) =>
                    {
                        if (result.Item1)
                        {
                            return true; //database is available
                        }

                        // Elapsed time is checked only after a failed attempt, so the total wait
                        // can exceed retryTimeMs by one attempt plus one interval.
                        if (sw.ElapsedMilliseconds > retryTimeMs)
                        {
                            return true; //we stop checking database availability, throw exception
                        }

                        // A failed attempt without an exception, such as a missing database, is
                        // retried until the time limit.
                        if (result.Item2 == null)
                        {
                            return false;
                        }

                        if (result.Item2 is InvalidOperationException invalidOperationException
                            && invalidOperationException.Message.Contains(
                                "context has changed since the database was created"))
                        {
                            // Unrecoverable error: model mismatch
                            Log.Error("Could not connect to Database at {ConnectionStringLoggable}: {IoeMessage}",
                                connectionStringLoggable, invalidOperationException.Message);
                            // stop checking database availability, throw exception
                            return true;
                        }

                        Log.Warning("Could not connect to Database at {ConnectionStringLoggable}: {ExMessage}",
                            connectionStringLoggable, result.Item2.Message);

                        // Stops at once on a login failure, because repeated bad-credential
                        // attempts can lock the account.
                        if (result.Item2.InnerException?.InnerException is SqlException e &&
                            e.Number == SQLHelper.sqlInvalidCredCode)
                        {
                            // Unrecoverable error: Invalid credentials. On continuous login attempts with invalid credential again and again, account may get locked.
                            Log.Error(e.Message);
                            // stop checking database availability, throw exception
                            return true;
                        }

                        return false; //retry internal continues...

                    });
                return executionResult;
            }
            catch (AggregateException e)
            {
                Log.Error(e,
                    "Failed to connect to Database at {ConnectionStringLoggable} after {RetryTimeMs} milliseconds of trying",
                        connectionStringLoggable, retryTimeMs);
                return false;
            }
        }

        /// <summary>
        /// Logger bound to this class through reflection on the declaring type of the static
        /// initializer.
        /// </summary>
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private const int DatabaseConnectionRetryIntervalSec = 2;
    }
}
