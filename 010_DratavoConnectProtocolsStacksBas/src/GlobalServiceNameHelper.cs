namespace Dratavo.Connect.Protocols.Stacks.Base
{
    /// <summary>
    /// This class serves TC's purpose for just storing the service name.
    /// It is mainly used for logging backups in the case of service crash.
    /// </summary>
    public static class GlobalServiceNameHelper
    {
        /// <summary>
        /// Gets or sets the ServiceName.
        /// </summary>
        public static string ServiceName { get; set; }
    }
}
