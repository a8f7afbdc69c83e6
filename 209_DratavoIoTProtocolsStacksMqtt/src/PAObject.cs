/*
 * Holds the adapter's shared, process-wide state: API definitions keyed by API id, client settings
 * inside a PersistentData wrapper, certificate records, an initialization flag and descriptive
 * fields serialized to JSON under their JsonProperty names. The static Instance returns a lazily
 * created single object unless a setter has replaced it. GetSettings and AddSettings create an
 * empty PersistentData on demand, so those settings accessors never dereference a null Storage.
 * GetApiInstancesInfo turns the stored settings into a JSON report that lists each API id with the
 * configured API IP address.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using log4net;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.HealthCheck;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions;
using Dratavo.IoT.Protocols.Utilities.Messages;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public class PAObject : IStateObject
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly Lazy<PAObject> Lazy = new Lazy<PAObject>(() => new PAObject());
        public ConcurrentDictionary<string, MqttApi> Definitions { get; } = new ConcurrentDictionary<string, MqttApi>();

        [JsonProperty("componentId")]
        public string ComponentId { get; set; } = string.Empty;

        private PAObject()
        {
        }

        /// <summary>
        /// When assigned through Instance, this overrides the lazily created object; assigning null
        /// makes Instance fall back to the lazy one again.
        /// </summary>
        private static PAObject instance;

        public static PAObject Instance
        {
            get => instance ?? Lazy.Value;
            set => instance = value;
        }

        public bool InitializationState { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("startupTime")]
        public System.DateTimeOffset StartupTime { get; set; }

        public PersistentData Storage { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("uptime")]
        public double Uptime { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("connectInstanceId")]
        public string ConnectInstanceId { get; private set; }

        /// <summary>
        /// Adds the definition for apiId or replaces an existing one. A null or empty id or a null
        /// definition returns false and stores nothing.
        /// </summary>
        public bool AddApiDefs(string apiId, MqttApi defs)
        {
            if (string.IsNullOrEmpty(apiId) || defs == null)
            {
                return false;
            }

            Definitions[apiId] = defs;

            return true;
        }

        /// <summary>
        /// Returns the previous settings. On the first call these are null, because Storage is then
        /// created empty.
        /// </summary>
        public MqttSettings AddSettings(MqttSettings settings)
        {
            if (this.Storage == null)
            {
                this.Storage = new PersistentData();
            }

            var oldSettings = this.Storage.ClientSettings;
            this.Storage.ClientSettings = settings;

            return oldSettings;
        }

        /// <summary>
        /// Returns null for an unknown apiId, since TryGetValue leaves the out value at its
        /// default.
        /// </summary>
        public MqttApi GetApiDefinitions(string apiId)
        {
            Definitions.TryGetValue(apiId, out var definitions);
            return definitions;
        }

        public IEnumerable<MqttApi> GetApiDefinitions()
        {
            return Definitions?.Values;
        }

        /// <summary>
        /// Returns null when the API id is unknown; otherwise the msgId lookup is left to that
        /// API's definition.
        /// </summary>
        public MessageDefinition GetMsgDefinitions(string apiId, string msgId)
        {
            return Definitions.TryGetValue(apiId, out var apiDef) ? apiDef.GetMessageDef(msgId) : null;
        }

        public MqttSettings GetSettings()
        {
            if (this.Storage == null)
            {
                this.Storage = new PersistentData();
            }
            return this.Storage.ClientSettings;
        }

        /// <summary>
        /// Clears only the settings and keeps the Storage wrapper, so a later GetSettings returns
        /// null without allocating.
        /// </summary>
        public void RemoveSettings()
        {
            if (this.Storage != null)
            {
                this.Storage.ClientSettings = null;
            }
        }

        public void Initialized(bool value)
        {
            this.InitializationState = value;
        }

        public bool IsInitialized()
        {
            return this.InitializationState;
        }

        /// <summary>
        /// For example, ApiIds a and b with address X give a→[X] and b→[X]. With a blank address
        /// each id maps to an empty list, and with no ids the map is empty.
        /// </summary>
        public string GetApiInstancesInfo()
        {
            var protocols = new Dictionary<string, List<string>>();
            var settings = GetSettings();
            var ipAddress = settings?.ApiIpAddress;

            if (settings?.ApiIds != null)
            {
                foreach (var apiId in settings.ApiIds)
                {
                    protocols[apiId] = new List<string>();
                }
            }

            if (!string.IsNullOrWhiteSpace(ipAddress))
            {
                foreach (var protocol in protocols)
                {
                    protocol.Value.Add(ipAddress);
                }
            }

            return MessageSerializer<ApiInstancesInfo>.SerializeToJson(
                new ApiInstancesInfo { Protocols = protocols });
        }

        /// <summary>
        /// Stores whatever the helper derives from value and reports success only when the result
        /// is not blank. A blank result is still kept.
        /// </summary>
        public bool SetConnectInstanceId(string value)
        {
            ConnectInstanceId = ConnectInstanceIdHelper.CreateConnectInstanceId(value);
            return !string.IsNullOrWhiteSpace(ConnectInstanceId);
        }

        private List<CertificateData> mqttCertificateDataList = new List<CertificateData>();

        /// <summary>
        /// Keeps at most one entry for each pair of certificate type and connected component. Any
        /// existing match is removed before the new data is appended, so the newest entry ends up
        /// last.
        /// </summary>
        public void AddCertificateData(CertificateData certificateData)
        {
            var mqttCertResponse = mqttCertificateDataList.FirstOrDefault(x =>
                x.CertificateType == certificateData.CertificateType &&
                x.ComponentConnectedTo == certificateData.ComponentConnectedTo);

            if (mqttCertResponse != null)
            {
                mqttCertificateDataList.Remove(mqttCertResponse);
            }
            mqttCertificateDataList.Add(certificateData);
        }

        /// <summary>
        /// Returns the live list, not a copy, so callers that modify it change the stored
        /// certificates.
        /// </summary>
        public List<CertificateData> GetCertificateList()
        {
            return mqttCertificateDataList;
        }
    }
}
