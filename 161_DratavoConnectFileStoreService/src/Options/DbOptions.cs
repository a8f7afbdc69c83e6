using Microsoft.Data.SqlClient;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Encryption;

namespace Dratavo.Connect.FileStoreService.Options;

/// <summary>
/// The SQL Server connection settings of the settings file; the password is stored encrypted.
/// </summary>
public class DbOptions
{
    public string dbServerName { get; set; }
    public string dbName { get; set; }
    public string dbUserId { get; set; }
    public string dbPasswordSecured { get; set; }
    public bool useWindowsIntegratedSecurity { get; set; }
    /// <summary>
    /// Kept as text and converted to seconds when the builder is made.
    /// </summary>
    public string sqlCommandTimeoutInSec { get; set; }

    public SqlConnectionStringBuilder GetStringBuilder(IDataProtector dataProtector)
    {
        return new SqlConnectionStringBuilder
        {
            DataSource = dbServerName,
            InitialCatalog = dbName,
            UserID = dbUserId ?? string.Empty,
            Password = string.IsNullOrEmpty(dbPasswordSecured) ? string.Empty : dataProtector.Decrypt(dbPasswordSecured),
            IntegratedSecurity = useWindowsIntegratedSecurity,
            CommandTimeout = sqlCommandTimeoutInSec.ConvertSecondsToInt() ?? 60
        };
    }
}
