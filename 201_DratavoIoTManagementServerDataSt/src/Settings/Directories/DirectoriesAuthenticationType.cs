/*
 * Directory authentication methods: anonymous, basic or negotiate, numbered zero to two.
 */
namespace Dratavo.IoT.ManagementServer.DataStructures.Settings.Directories
{
    public enum DirectoriesAuthenticationType
    {
        Anonymous,
        Basic,
        Negotiate
    }
}
