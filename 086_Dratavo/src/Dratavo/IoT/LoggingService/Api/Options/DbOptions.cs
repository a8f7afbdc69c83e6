/*
 * Binds database settings and turns them into a SqlConnectionStringBuilder. The stored password is
 * decrypted with the caller's IDataProtector, and the timeouts come from string settings.
 */
using Microsoft.Data.SqlClient;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Encryption;

namespace Dratavo.IoT.LoggingService.Api.Options
{
    public class DbOptions
    {
        public const string AppSettings = "AppSettings";
        private const int DefaultSqlCommandTimeoutInSec = 60;
        private const int DefaultSqlConnectionTimeoutInSec = 30;
        public string dbServerName { get; set; }

        public string dbName { get; set; }

        public string dbUserId { get; set; }

        public string dbPasswordSecured { get; set; }

        public string dbApplicationName { get; set; }

        public bool useWindowsIntegratedSecurity { get; set; }
        /// <summary>
        /// Timeouts are kept as strings. GetStringBuilder converts them and falls back to 60 s for
        /// commands and 30 s for connecting when the conversion yields null; for example, an unset
        /// sqlCommandTimeoutInSec gives CommandTimeout 60.
        /// </summary>
        public string sqlCommandTimeoutInSec { get; set; }
        public string sqlConnectionTimeoutInSec { get; set; }

        public SqlConnectionStringBuilder GetStringBuilder(IDataProtector dataProtector)
        {
            // Decryption runs on every call, so each new builder carries the decrypted password,
            // and a null user id becomes an empty string.
            return new SqlConnectionStringBuilder
            {
                DataSource = dbServerName,
                InitialCatalog = dbName,
                UserID = dbUserId ?? string.Empty,
                Password = dataProtector.Decrypt(dbPasswordSecured),
                ApplicationName = dbApplicationName,
                IntegratedSecurity = useWindowsIntegratedSecurity,
                CommandTimeout = sqlCommandTimeoutInSec.ConvertSecondsToInt() ?? DefaultSqlCommandTimeoutInSec,
                ConnectTimeout = sqlConnectionTimeoutInSec.ConvertSecondsToInt() ?? DefaultSqlConnectionTimeoutInSec
            };
        }
    }
}
