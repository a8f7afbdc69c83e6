/*
 * Maps each protocol key to a table of instance addresses and their credentials; the inner table
 * starts empty, but Protocols may be null.
 */
using System.Collections.Generic;

namespace Dratavo.Connect.Protocols.Utilities.Messages
{
    public class ApiInstancesInfo
    {
        public Dictionary<string, ApiInstanceAddressToCredentialsMapping> Protocols { get; set; }
    }

    public class ApiInstanceAddressToCredentialsMapping
    {
        public Dictionary<string, string> InstanceAddressesToCredentials { get; set; } = new();
    }
}
