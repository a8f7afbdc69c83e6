/*
 * Stores a cluster role and a last update time alongside the component id inherited from
 * BaseClusterSettings, and exposes them by name to a parser through IParserDataObject.
 * GetJsonToken reads a value as a JToken, SetToken writes one from a string, and Serialize writes
 * the whole object as JSON with null members left out.
 */
using System;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Dratavo.IoT.NetStandardCommon.Logging;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;

namespace Dratavo.IoT.Protocols.Stacks.MqttRpc.Utilities
{
    public class MqttRpcClusterSettingsLegacy : BaseClusterSettings, IParserDataObject
    {
        #region Constants

        /// <summary>
        /// Logger for this class, used to report unknown names passed to SetToken.
        /// </summary>
        private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

        private static readonly JsonSerializerSettings JsonSerializerSettingsNullIgnore = new JsonSerializerSettings
        {
            NullValueHandling = NullValueHandling.Ignore
        };

        #endregion

        #region Public Properties

        [JsonProperty(PropertyName = "ClusterRole")]
        public ClusterPaRole ClusterRole { get; set; }

        [JsonProperty(PropertyName = "LastUpdateTimeUtc")]
        public DateTime LastUpdateTimeUtc { get; set; }

        #endregion

        #region Constructors

        [JsonConstructor]
        public MqttRpcClusterSettingsLegacy()
        {
        }

        /// <summary>
        /// Stamps the creation time in UTC, so a new instance counts as updated at the moment it is
        /// built.
        /// </summary>
        public MqttRpcClusterSettingsLegacy(string clusterPaComponentId, ClusterPaRole clusterRole)
        {
            ClusterPaComponentId = clusterPaComponentId;
            ClusterRole = clusterRole;
            LastUpdateTimeUtc = DateTime.UtcNow;
        }

        #endregion

        #region Implementation of IParserDataObject

        /// <summary>
        /// Unknown names fall through the switch and return null; the role is returned as its int
        /// value rather than its enum name.
        /// </summary>
        public JToken GetJsonToken(string name)
        {
            JToken value = null;
            switch (name)
            {
                case "ClusterPaComponentId":
                    value = ClusterPaComponentId;
                    break;
                case "ClusterRole":
                    value = (int)ClusterRole;
                    break;
                case "LastUpdateTimeUtc":
                    value = LastUpdateTimeUtc;
                    break;
            }
            return value;
        }

        public string GetXmlToken(string name)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Returns false only for an unrecognised name; a recognised name whose value fails to
        /// parse leaves the property unchanged and still returns true.
        /// </summary>
        public bool SetToken(string name, string value)
        {
            switch (name)
            {
                case "ClusterPaComponentId":
                    ClusterPaComponentId = value;
                    break;
                case "ClusterRole":
                    {
                        // Case is ignored when matching the enum name, and Enum.TryParse also
                        // accepts a numeric string.
                        if (Enum.TryParse(value, true, out ClusterPaRole parsedClusterRole))
                        {
                            ClusterRole = parsedClusterRole;
                        }

                        break;
                    }
                case "LastUpdateTime":
                    {
                        // The value is a signed offset in seconds from the current UTC time, not
                        // an absolute time: "30" sets it 30 seconds ahead and "-60" one minute
                        // back.
                        if (int.TryParse(value, out var lastUpdateTime))
                        {
                            LastUpdateTimeUtc = DateTime.UtcNow.AddSeconds(lastUpdateTime);
                        }
                        break;
                    }
                default:
                    Log.Debug("Unknown assignment " + value + " in " + name);
                    return false;
            }
            return true;
        }
        #endregion

        public string Serialize()
        {
            return JsonConvert.SerializeObject(this, JsonSerializerSettingsNullIgnore);
        }
    }
}
