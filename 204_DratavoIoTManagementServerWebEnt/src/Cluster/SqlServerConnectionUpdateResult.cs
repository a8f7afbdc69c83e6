namespace Dratavo.IoT.ManagementServer.WebEntities.Cluster;

public class SqlServerConnectionUpdateResult
{
    public List<string>? InstanceNames { get; set; }
    public List<SqlServerConnectionUpdateIndividualResult>? PerInstanceResults { get; set; }
    /// <summary>
    /// Each aggregate is true when the per-instance list is null. UpdateNotRequired is otherwise
    /// true only when every instance reports it; the others are true as soon as any one instance
    /// reports the flag, and an empty list yields false.
    /// </summary>
    public bool UpdateNotRequired => PerInstanceResults == null || PerInstanceResults.All(x => x.UpdateNotRequired);
    public bool ServerAvailable => PerInstanceResults == null || PerInstanceResults.Any(x => x.ServerAvailable);
    /// <summary>
    /// Only instances flagged ActiveMs are considered; if none are, the result is false unless the
    /// list itself is null.
    /// </summary>
    public bool ActiveMsUpdateNotRequired => PerInstanceResults == null || PerInstanceResults.Where(x => x.ActiveMs).Any(x => x.UpdateNotRequired);
    public bool ActiveMsRebootNotRequired => PerInstanceResults == null || PerInstanceResults.Where(x => x.ActiveMs).Any(x => x.RebootNotRequired);
}
