using System.Collections.Generic;

namespace Dratavo.IoT.Protocols.Utilities.Messages
{
    /// <summary>
    /// Each key is an adapter instance id, and each list holds the platform API ids mapped to it.
    /// </summary>
    public class ApiInstancesInfo
    {
        /// <summary>
        /// A mapping of Adapter Instance ID's to Platform API ID's.
        /// </summary>
        public Dictionary<string, List<string>> Protocols { get; set; }
    }
}
