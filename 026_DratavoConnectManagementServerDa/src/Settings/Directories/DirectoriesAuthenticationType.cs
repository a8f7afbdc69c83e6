namespace Dratavo.Connect.ManagementServer.DataStructures.Settings.Directories
{
    /// <summary>
    /// Anonymous is the zero default.
    /// </summary>
    public enum DirectoriesAuthenticationType
    {
        Anonymous = 0,
        Basic = 1,
        Negotiate = 2
    }
}
