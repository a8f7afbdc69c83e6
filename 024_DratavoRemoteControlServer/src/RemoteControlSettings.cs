namespace Dratavo.RemoteControl.Server;

/// <summary>
/// Contains settings for Remote Control service.
/// </summary>
public class RemoteControlSettings
{
    /// <summary>
    /// Video recording settings (for both console and Agent recordings)
    /// </summary>
    public VideoRecordingSettings VideoRecordingSettings;

    /// <summary>
    /// Screen converter settings
    /// </summary>
    public ScreenConverterSettings ScreenConverterSettings;

    /// <summary>
    /// Gets or sets RDP user name.
    /// </summary>
    public string WaylandRdpUserName { get; set; }

    /// <summary>
    /// Gets or sets RDP password.
    /// </summary>
    public string WaylandRdpPassword { get; set; }
}
