/*
 * SQL Server facts: machine, host, version, edition, integer properties by name and each SQL
 * user's list of roles; either map may be null.
 */
namespace Dratavo.Connect.Common.Cloning;

public class SqlServerInfo
{
    public string? SqlMachineName { get; set; }
    public string? SqlHost { get; set; }
    public string? SqlVersion { get; set; }
    public string? SqlEdition { get; set; }

    public Dictionary<string, int>? Properties { get; set; }
    public Dictionary<string, List<string>>? SqlUserToRoles { get; set; }
}
