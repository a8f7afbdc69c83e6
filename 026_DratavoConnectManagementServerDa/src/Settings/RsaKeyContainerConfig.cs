namespace Dratavo.Connect.ManagementServer.DataStructures.Settings;

/// <summary>
/// The "RSAKeyContainerName" setting: the name of the key container, generated when the setting is first stored.
/// </summary>
public class RsaKeyContainerConfig
{
    public string RsaKeyContainerName { get; set; }
}
