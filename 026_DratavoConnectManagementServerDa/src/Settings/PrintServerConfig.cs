using System.Text.Json.Serialization;

namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The print server address stored as JSON in the Settings row named PrintServerConfig
/// (written by migration IOT29171 as {"Host":null,"Port":0}).
/// </summary>
public class PrintServerConfig
{
    public string Host { get; set; }

    public int Port { get; set; }
}
