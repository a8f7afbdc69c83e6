/*
 * Holds SNMP agent and trap settings for a simulated device, serialized to JSON under the names
 * given by each JsonPropertyName attribute. Every property has a public setter and most start from
 * a fixed default, so a new instance already carries values; the four without an initializer start
 * as null strings or zero.
 */
using System.Text.Json.Serialization;

namespace Dratavo.Connect.Simulators.Common.BluetoothDevice;

public class Snmp
{
    /// <summary>
    /// Snmp enable/disabled.
    /// </summary>
    [JsonPropertyName("enabled")]
    public bool Enabled { get; set; } = true;
    
    /// <summary>
    /// The contact, name, location and most security and destination strings all start as the same
    /// placeholder text.
    /// </summary>
    [JsonPropertyName("sysContact")]
    public string SysContact { get; set; } = "DRATAVO";
    
    [JsonPropertyName("sysName")]
    public string SysName { get; set; } = "DRATAVO"; 
    
    [JsonPropertyName("sysLocation")]
    public string SysLocation { get; set; } = "DRATAVO"; 
    
    /// <summary>
    /// The default is the string "10", not a number, so it serializes as a JSON string.
    /// </summary>
    [JsonPropertyName("printerMarkerCounterUnit")]
    public string PrinterMarkerCounterUnit { get; set; } = "10";
    
    /// <summary>
    /// The C# property name is lower-case but the JSON name comes from the attribute, so renaming
    /// the property leaves the wire name unchanged.
    /// </summary>
    [JsonPropertyName("trapCommunity")]
    public string trapCommunity { get; set; } = "DRATAVO"; 
    
    [JsonPropertyName("agentReadOnlyUserSecurity")]
    public string AgentReadOnlyUserSecurity { get; set; } = "DRATAVO";
    
    /// <summary>
    /// ? [v1, v2, v3].
    /// </summary>
    [JsonPropertyName("agentReadOnlySnmpVersion")]
    public string AgentReadOnlySnmpVersion { get; set; } = "v2";

    /// <summary>
    /// ? [v1, v2, v3].
    /// </summary>
    [JsonPropertyName("agentReadWriteSnmpVersion")]
    public string AgentReadWriteSnmpVersion { get; set; } = "v2";
    
    /// <summary>
    /// ? MD5, NONE.
    /// </summary>
    [JsonPropertyName("agentReadWriteUserAuthProtocol")]
    public string AgentReadWriteUserAuthProtocol { get; set; } = "MD5";
    
    /// <summary>
    /// ? MD5, NONE.
    /// </summary>
    [JsonPropertyName("agentReadOnlyUserAuthProtocol")]
    public string AgentReadOnlyUserAuthProtocol { get; set; }
    
    /// <summary>
    /// ? MD5, NONE.
    /// </summary>
    [JsonPropertyName("agentReadWritePrivateAuthProtocol")]
    public string AgentReadWritePrivateAuthProtocol { get; set; } = "MD5";
    
    /// <summary>
    /// ? MD5, NONE.
    /// </summary>
    [JsonPropertyName("agentReadOnlyPrivateAuthProtocol")]
    public string AgentReadOnlyPrivateAuthProtocol { get; set; }
    
    /// <summary>
    /// ? (v1, v2, v3).
    /// </summary>
    [JsonPropertyName("trapSnmpVersion")]
    public string TrapSnmpVersion { get; set; } = "v2";
    
    [JsonPropertyName("trapsEnabled")]
    public bool TrapsEnabled { get; set; } = true;
    
    /// <summary>
    /// An int defaulting to 2, unlike the version settings above, which are strings such as "v2".
    /// </summary>
    [JsonPropertyName("trapIpVersion")]
    public int TrapIpVersion { get; set; } = 2;
    
    /// <summary>
    /// Three IPv4 and three IPv6 trap destinations are separate fixed properties, so another
    /// destination needs a new property and JSON name.
    /// </summary>
    [JsonPropertyName("trapLan4Destination1")]
    public string TrapLan4Destination1 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapLan4Destination2")]
    public string TrapLan4Destination2 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapLan4Destination3")]
    public string TrapLan4Destination3 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapLan6Destination1")]
    public string TrapLan6Destination1 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapLan6Destination2")]
    public string TrapLan6Destination2 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapLan6Destination3")]
    public string TrapLan6Destination3 { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapEngId")]
    public string TrapEngId { get; set; } = "DRATAVO";
    
    [JsonPropertyName("trapUserAuthProtocol")]
    public string TrapUserAuthProtocol { get; set; } = "MD5";
    
    /// <summary>
    /// ? MD5, NONE.
    /// </summary>
    [JsonPropertyName("trapPrivateAuthProtocol")]
    public string TrapPrivateAuthProtocol { get; set; } = "MD5";
    
    /// <summary>
    /// Starts null while its read-only counterpart has a default.
    /// </summary>
    [JsonPropertyName("agentReadWriteUserSecurity")]
    public string AgentReadWriteUserSecurity { get; set; }
    
    /// <summary>
    /// Starts at 0 even though all six trap destination strings start filled; this class does not
    /// keep the count in step with them.
    /// </summary>
    [JsonPropertyName("trapDestinationCount")]
    public int TrapDestinationCount { get; set; }
}
