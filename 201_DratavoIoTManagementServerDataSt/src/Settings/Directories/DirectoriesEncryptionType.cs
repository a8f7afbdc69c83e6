/*
 * Directory connection encryption: None at zero by default, or Ssl.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories
{
    public enum DirectoriesEncryptionType
    {
        None,
        Ssl
    }
}
