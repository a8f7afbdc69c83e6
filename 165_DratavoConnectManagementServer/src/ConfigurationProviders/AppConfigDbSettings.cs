namespace Dratavo.Connect.ManagementServer.ConfigurationProviders;

/// <summary>
/// The database connection settings read from the AppSettings section of the settings file.
/// </summary>
public class AppConfigDbSettings
{
    public bool UseWindowsIntegratedSecurity { get; set; }

    public string DbServerName { get; set; } = string.Empty;

    public string DbName { get; set; } = string.Empty;

    public string DbUserId { get; set; } = string.Empty;

    public string DbPasswordSecured { get; set; } = string.Empty;
}
