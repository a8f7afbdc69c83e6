/*
 * Collects per-instance update results and folds them into cluster-wide flags. A null result list
 * makes every flag true.
 */
namespace Dratavo.Connect.ManagementServer.WebEntities.Cluster
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Text.Json.Serialization;

  using Newtonsoft.Json;

  public class SqlServerConnectionUpdateResult
  {
    public List<string> InstanceNames { get; set; }

    public List<SqlServerConnectionUpdateIndividualResult> PerInstanceResults { get; set; }

    /// <summary>
    /// True only when every instance reports it.
    /// </summary>
    public bool UpdateNotRequired => this.PerInstanceResults is null ||
      this.PerInstanceResults.All(x => x.UpdateNotRequired);

    /// <summary>
    /// True if any instance is reachable; an empty list gives false, while UpdateNotRequired gives
    /// true.
    /// </summary>
    public bool ServerAvailable => this.PerInstanceResults is null ||
      this.PerInstanceResults.Any(x => x.ServerAvailable);

    /// <summary>
    /// Only active instances count, and one active instance not needing an update is enough to
    /// return true; a non-null list with no active entry gives false.
    /// </summary>
    public bool ActiveMsUpdateNotRequired => this.PerInstanceResults is null ||
      this.PerInstanceResults.Where(x => x.ActiveMs).Any(x => x.UpdateNotRequired);

    public bool ActiveMsRebootNotRequired => this.PerInstanceResults is null ||
      this.PerInstanceResults.Where(x => x.ActiveMs).Any(x => x.RebootNotRequired);
  }
}
