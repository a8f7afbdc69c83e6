using Dratavo.Connect.ManagementServer.DataStructures.Settings;

namespace Dratavo.Connect.ManagementServer.WebEntities.Settings;

/// <summary>
/// The print server address as the settings endpoints read and return it.
/// </summary>
public class PrintServerConfigView
{
    public PrintServerConfigView()
    {
    }

    public PrintServerConfigView(PrintServerConfig printServerConfig)
    {
        Host = printServerConfig.Host;
        Port = printServerConfig.Port;
    }

    public string Host { get; set; }

    public int Port { get; set; }
}
