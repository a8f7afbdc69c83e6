namespace Dratavo.Connect.ManagementServer.Rules.Engine2.Persistence;

/// <summary>
/// A lighter weight version of a <see cref="Rule"/> that is used in a UpdateOperation processing workflow
/// </summary>
public class DataCollectionRule
{
    /// <summary>
    /// Carries only the id and the property names a rule collects, without parsing the whole rule.
    /// </summary>
    public int RuleId { get; set; }
    public IReadOnlyCollection<string> CollectedDeviceProperties { get; set; }
}
