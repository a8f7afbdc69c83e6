using Dratavo.Connect.Common.Definitions.DataTypes;

namespace Dratavo.Connect.TransactionEngine.Communication;

/// <summary>
/// This class is used to send data file from protocols to LUGI.
/// </summary>
public class DataFileMessage
{
    /// <summary>
    /// IncomingManagementServerMessage.ToString logs only DataFile. RequestInputs, user and rule
    /// ids never reach log lines.
    /// </summary>
    public DataFileType DataFile { get; set; }
    public string DeviceInternalId { get; set; }
    public string ProtocolAdapterInternalId { get; set; }
    public uint RequestId { get; set; }
    /// <summary>
    /// RuleId associated with this action. 
    /// </summary>
    public int? RuleId { get; set; }
    /// <summary>
    /// Id of the user who performed the action.
    /// </summary>
    /// <remarks>Null if no user associated with the action. Eg. Rule vs ActionRun and DCC run</remarks>
    public int? UserId { get; set; }
    //Key -> ObjectDefinitionId
    public Dictionary<string, string> RequestInputs { get; set; }
}
