using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace Dratavo.IoT.NetStandardCommon.Clusterization
{
    /// <summary>
    /// Describes the initializer actions of protocol adapter.
    /// </summary>
    /// <remarks>
    /// This data structure should not be immutable as in some scenarios it might be useful to swap the actions (for protocol (de)composition).
    /// </remarks>
    public class ProtocolAdapterValidationRequest
    {
        /// <summary>
        /// The form of the initializer action list.
        /// </summary>
        public List<JObject> InitActions { get; set; }
    }
}
