/*
 * Holds a whole device profile: its protocol and API type ids, properties and actions keyed by id,
 * fingerprint, display flags and supported protocols. The copy constructor produces a working copy
 * whose dictionaries can be changed freely, while Serialize and Deserialize convert to and from
 * JSON through MessageSerializer and time each call under the same metric.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using Dratavo.Connect.Common;
using Dratavo.Connect.SemanticEngine.Models.Data;
using Dratavo.Connect.Telemetry;

namespace Dratavo.Connect.ProtocolDefinitions.Models.Profile
{
    public sealed class ProfileRepresentation : IProfileRepresentation
    {
        [JsonPropertyName("protocolId")]
        public string ProtocolId { get; set; }
        [JsonPropertyName("id")]
        public string Id { get; set; }
        [JsonPropertyName("apiTypeIds")]
        public IReadOnlyList<string> ApiTypeIds { get; set; }
        [JsonPropertyName("properties")]
        public Dictionary<string, ProfileProperty> Properties { get; init; } = new Dictionary<string, ProfileProperty>();
        [JsonPropertyName("actions")]
        public Dictionary<string, Actions.Action> Actions { get; init; } = new Dictionary<string, Actions.Action>();
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("fingerprint")]
        public IFingerprint Fingerprint { get; set; }
        [JsonPropertyName("hide")]
        public bool Hide { get; set; }
        [JsonPropertyName("oemGroup")]
        public string OemGroup { get; set; }
        [JsonPropertyName("supportedProtocols")]
        public List<SupportedProtocolDataType> SupportedProtocols { get; set; }
        [JsonPropertyName("isAgent")]
        public bool IsAgent { get; set; }
        [JsonPropertyName("isLinkedPrinter")]
        public bool IsLinkedPrinter { get; set; }

        public ProfileRepresentation()
        {
        }

        // We want to use this to clone a profile as we don't want to modify the underlying profile itself. This way we can keep the original profile as is in storage etc.
        public ProfileRepresentation(ProfileRepresentation profile)
        {
            // Scalars and strings are copied by value; the reference members noted below are
            // shared with the source.
            this.ProtocolId = profile.ProtocolId;
            this.Id = profile.Id;
            // ApiTypeIds, Fingerprint and SupportedProtocols are shared references, so changing
            // the contents of these objects also changes the source profile.
            this.ApiTypeIds = profile.ApiTypeIds;
            // A new dictionary, but the same ProfileProperty objects: adding or removing keys is
            // isolated, while changes to a property object reach the source.
            this.Properties = new Dictionary<string, ProfileProperty>(profile.Properties);
            // Actions get a deeper copy than properties: each Action is cloned together with its
            // inputs.
            this.Actions = profile.Actions.ToDictionary(k => k.Key, v => v.Value.Clone());
            this.Name = profile.Name;
            this.Fingerprint = profile.Fingerprint;
            this.Hide = profile.Hide;
            this.OemGroup = profile.OemGroup;
            this.SupportedProtocols = profile.SupportedProtocols;
            this.IsLinkedPrinter = profile.IsLinkedPrinter;
            this.IsAgent = profile.IsAgent;
        }

        public static string Serialize(ProfileRepresentation profile)
        {
            // The stopwatch is disposed when the using block ends, after the JSON has been
            // produced, so the measured time covers the whole serialization.
            using (var stopwatch = CommonMetricsHelper.StopWatch(CommonMetrics.ProfileSerialization, true))
            {
                return MessageSerializer<ProfileRepresentation>.SerializeToJson(profile);
            }
        }

        public static ProfileRepresentation Deserialize(string profile)
        {
            using (var stopwatch = CommonMetricsHelper.StopWatch(CommonMetrics.ProfileSerialization, true))
            {
                // Recorded under the same metric as Serialize, so the metric mixes both
                // directions.
                return MessageSerializer<ProfileRepresentation>.DeserializeFromJson(profile);
            }
        }
    }
}
