/*
 * Holds a StreamingEndpoint list that a new instance starts with as an empty list rather than
 * null.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Dratavo.Identity.Resources.Model.Streaming
{
    public class StreamingMetadata
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public StreamingMetadata()
        {
            // DefaultValueHandling.Ignore drops only a null list from JSON output; this empty list
            // is still written.
            Endpoints = new List<StreamingEndpoint>();
        }

        /// <summary>
        /// Endpoints
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Ignore)]
        public List<StreamingEndpoint> Endpoints { get; set; }
    }
}
