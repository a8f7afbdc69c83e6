namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The Slack workspace settings (setting "SlackConfig"): bot token, or rotating access/refresh tokens of the app client.
/// </summary>
public class SlackConfig
{
    public bool Enabled { get; set; }

    public string ServerAddress { get; set; } = null!;

    public string? BotToken { get; set; }

    public bool UseTokenRotation { get; set; }

    public string? ClientId { get; set; }

    public string? ClientSecret { get; set; }

    public string? AccessToken { get; set; }

    public string? RefreshToken { get; set; }
}
