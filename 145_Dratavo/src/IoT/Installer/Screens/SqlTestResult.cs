/*
 * Carries the outcome of a database connection test: a three-level status with a message, the
 * credentials and connection string used, a failover pre-update check result, and the databases
 * found with their states. ExistingDbs is never null, because both constructors replace null with
 * an empty list and its setter is private.
 */
namespace Dratavo.IoT.Installer.Screens;

internal enum SqlTestStatus
{
	SUCCESS,
	WARNING,
	ERROR
}

internal class SqlTestResult
{
	internal SqlTestResult(SqlTestStatus status, string message, List<(string name, string state)> existingDbs)
	{
		Status = status;
		Message = message;
		ExistingDbs = existingDbs ?? new List<(string name, string state)>();
	}

	/// <summary>
	/// Status keeps its default, SUCCESS (the first enum member), and Message stays null.
	/// </summary>
	internal SqlTestResult(List<(string name, string state)> existingDbs)
	{
		ExistingDbs = existingDbs ?? new List<(string name, string state)>();
	}

	internal SqlTestStatus Status { get; set; }
	internal string Message { get; set; }

	internal bool IsIntegratedSecurity { get; set; }

	internal string Username { get; set; }
	internal string Password { get; set; }
	internal string Server { get; set; }
	internal string ConnectionString { get; set; }

	internal FailoverPreUpdateCheckResult MsFailoverPreUpdateCheckResult { get; set; }

	internal List<(string name, string state)> ExistingDbs { get; private set; }

	internal bool CheckDbPresent(string dbName)
	{
		// The name match is exact and case-sensitive, and a database in any state other than
		// "ONLINE", such as "OFFLINE", counts as absent.
		return ExistingDbs.Any(db => db.name == dbName && db.state == "ONLINE");
	}

	public override string ToString()
	{
		return $"DB test result: {Status} {Message}";
	}
}
