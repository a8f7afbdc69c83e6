namespace Dratavo.RemoteControl.Server.MobiControlPermissionsClient.Utilities
{
    /// <summary>
    /// Specifies request format type.
    /// </summary>
    public enum RequestFormat
    {
        /// <summary>
        /// JSON format.
        /// </summary>
        Json,

        /// <summary>
        /// XML format.
        /// </summary>
        Xml
    }
}
