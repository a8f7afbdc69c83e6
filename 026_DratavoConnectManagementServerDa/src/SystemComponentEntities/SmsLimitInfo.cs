namespace Dratavo.Connect.ManagementServer.DataStructures.SystemComponentEntities;

/// <summary>
/// Data Structure - Represents a limit info and the service currently taking it.
/// </summary>
public class SmsLimitInfo : IDatabaseEntity
{
    /// <inheritdoc />
    public int Id { get; set; }

    /// <summary>
    /// The last limit count serialized to json.
    /// </summary>
    public string SmsLimitJsonInfo { get; set; }
}
