/*
 * Process-wide singleton holding protocol stack status fields, with JSON key names set for
 * Json.NET. The private constructor and Lazy<T> allow only one instance, which is created
 * thread-safely on the first read of Instance.
 */
using System;
using Newtonsoft.Json;

namespace Dratavo.IoT.Protocols.Stacks.Lwm2m
{
    public class ProtocolStackState
    {
        private static readonly Lazy<ProtocolStackState> Lazy = new Lazy<ProtocolStackState>(() => new ProtocolStackState());

        private ProtocolStackState()
        {
        }

        public static ProtocolStackState Instance => Lazy.Value;

        [JsonProperty("initialized")]
        public bool Initialized { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("startupTime")]
        public DateTimeOffset StartupTime { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("uptime")]
        public double Uptime { get; set; }

        /// <summary>
        /// Serialized under the key UTCtime, whose capitals differ from the camel-case keys beside
        /// it.
        /// </summary>
        [JsonProperty("UTCtime")]
        public DateTimeOffset UtCtime { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }
    }
}
