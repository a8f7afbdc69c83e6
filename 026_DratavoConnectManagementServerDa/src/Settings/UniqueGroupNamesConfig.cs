namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// Whether device group names must be unique (setting "UniqueGroupNamesConfig").
/// </summary>
public class UniqueGroupNamesConfig
{
    public bool? Enabled { get; set; }
}
