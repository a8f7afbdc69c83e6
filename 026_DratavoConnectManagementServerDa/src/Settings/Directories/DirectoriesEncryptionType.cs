/*
 * Directory connection encryption; None is 0 and Ssl is 1.
 */
namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    public enum DirectoriesEncryptionType
    {
        None = 0,
        Ssl = 1
    }
}
