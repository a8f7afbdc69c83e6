using System;
using System.Collections.Generic;

namespace Dratavo.CloudLink.Abstractions.Data
{
    /// <summary>
    /// Represents response message for a conduit request received over identity service.
    /// </summary>
    /// <typeparam name="TResponse">Response message type.</typeparam>
    public class TransportResponse<TResponse>
    {
        /// <summary>
        /// Represents response to a conduit request received over identity service.
        /// </summary>
        public TResponse Response { get; set; }

        /// <summary>
        /// Represents an exception during conduit request processing over identity service.
        /// </summary>
        public Exception Exception { get; set; }

        /// <summary>
        /// Represents request attributes.
        /// </summary>
        public Dictionary<string, string> Attributes { get; set; }
    }
}
