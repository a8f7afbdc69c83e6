namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The Snap server settings (setting "SnapConfig").
/// </summary>
public class SnapConfig
{
    public string Url { get; set; } = null!;

    public bool Enabled { get; set; }
}
