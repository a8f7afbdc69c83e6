/*
 * Carries a new SQL server connection and how to apply it: validate only, skip validation, or
 * choose local and/or remote instances.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster
{
  using System.Text.Json.Serialization;

  using Newtonsoft.Json;

  public class SqlServerConnectionUpdateInfo
  {
    public bool ValidateOnly { get; set; }

    public bool AcceptWithoutValidation { get; set; }

    public bool ApplyToLocalInstance { get; set; }

    public bool ApplyToRemoteInstances { get; set; }

    /// <summary>
    /// Nullable, so an omitted period stays distinct from zero minutes.
    /// </summary>
    public int? MaintenancePeriodMin { get; set; }

    public string ServerName { get; set; }

    public string UserName { get; set; }

    public string UserPassword { get; set; }

    public bool UseIntegratedSecurity { get; set; }
  }
}
