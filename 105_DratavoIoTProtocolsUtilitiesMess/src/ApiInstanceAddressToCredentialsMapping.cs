using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    /// <summary>
    /// Keys are instance addresses and values their credentials; the dictionary starts empty, never
    /// null, and a duplicate address overwrites its earlier entry.
    /// </summary>
    public class ApiInstanceAddressToCredentialsMapping
    {
        /// <summary>
        /// A key-value pair presenting an API instance address and associated credentials needed to make it work correctly to a client.
        /// </summary>
        public Dictionary<string, string> InstanceAddressesToCredentials { get; set; } = new Dictionary<string, string>(); 
    }
}
