/*
 * Input for a SQL Server connection change: validation and scope flags, an optional maintenance
 * period in minutes, and server and login details, with no JSON name attributes.
 */
namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class SqlServerConnectionUpdateInfo
{
    public bool ValidateOnly { get; set; }
    public bool AcceptWithoutValidation { get; set; }

    public bool ApplyToLocalInstance { get; set; }
    public bool ApplyToRemoteInstances { get; set; }

    public int? MaintenancePeriodMin { get; set; }

    public string ServerName { get; set; }
    public string UserName { get; set; }

    public string UserPassword { get; set; }
    public bool UseIntegratedSecurity { get; set; }
}
