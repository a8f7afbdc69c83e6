/*
 * Result of a SQL connection test: status, message, connection details on success, and the
 * name/state pairs of the listed databases. Both constructors replace a null database list with an
 * empty one, so CheckDbPresent needs no null check. The internal constructor leaves Status and
 * Message to an object initializer.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.Connect.Installer.Common.Services
{
    public class SqlTestResult
    {
        public SqlTestResult(SqlTestStatus status, string message, List<(string db, string state)> existingDbs)
        {
            Status = status;
            Message = message;
            ExistingDbs = existingDbs ?? new List<(string db, string state)>();
        }

        internal SqlTestResult(List<(string db, string state)> existingDbs)
        {
            ExistingDbs = existingDbs ?? new List<(string db, string state)>();
        }

        public SqlTestStatus Status { get; set; }
        public string Message { get; set; }
        public bool IsIntegratedSecurity { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public string Server { get; set; }
        public string ConnectionString { get; set; }
        public string SqlServerVersion { get; set; }
        public List<(string dbName, string state)> ExistingDbs { get; private set; }

        /// <summary>
        /// True only for an exact, case-sensitive name match whose state is "ONLINE". OFFLINE or
        /// any other state counts as absent.
        /// </summary>
        public bool CheckDbPresent(string dbName)
        {
            return ExistingDbs.Any(db => db.dbName == dbName && db.state == "ONLINE");
        }

        public override string ToString()
        {
            return $"DB test result: {Status} {Message}";
        }
    }
}
