/*
 * Holds one process-wide state for the REST stack: API definitions keyed by API id, per-instance
 * settings in a lazily created store keyed by the pair (apiId, apiInstanceId), descriptive fields
 * of the running instance, and a certificate list. The two-argument TryAddSettings takes the
 * instance id from the settings' address and falls back to the host of a registered definition, so
 * AddApiDefs should run before settings without an address are added. Lookups return null or false
 * on empty ids or a missing store instead of throwing.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using Common;
    using Common.HealthCheck;
    using Newtonsoft.Json;
    using Utilities;
    using Utilities.Messages;
    using Utilities.PACommon;

    using ILog = log4net.ILog;
    using LogManager = log4net.LogManager;

    public class StateObject : IStateObject
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// AddCertificateData keeps at most one entry here per (CertificateType,
        /// ComponentConnectedTo) pair; GetCertificateList hands out this same list object, not a
        /// copy.
        /// </summary>
        private List<CertificateData> restCertificateDataList = new List<CertificateData>();

        /// <summary>
        /// Only one instance exists: the constructor is private and this static field is exposed
        /// through Instance.
        /// </summary>
        private static readonly StateObject Singleton = new StateObject();

        private StateObject()
        {
        }

        public static StateObject Instance => Singleton;

        /// <summary>
        /// Maps an API id to its RestAPI definition; AddApiDefs overwrites an existing entry, and
        /// TryAddSettings reads Host from here when a settings object has no address.
        /// </summary>
        public ConcurrentDictionary<string, RestAPI> Definitions { get; set; } = new ConcurrentDictionary<string, RestAPI>();

        /// <summary>
        /// Gets or sets the discoveredApiAddresses list. Api registry keeps API addresses, that it discovers
        /// </summary>
        /// <value>
        /// Saves addresses, discovered by API Registry
        /// </value>
        public ConcurrentDictionary<string, List<string>> DiscoveredApiAddresses { get; set; } = new ConcurrentDictionary<string, List<string>>();

        /// <summary>
        /// The JsonProperty names below fix the JSON keys of the instance description; members
        /// without the attribute keep their C# names under default Newtonsoft settings.
        /// </summary>
        [JsonProperty("manufacturer")]
        public string Manufacturer { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("version")]
        public string Version { get; set; }

        [JsonProperty("ipAddress")]
        public string IpAddress { get; set; }

        [JsonProperty("uptime")]
        public double Uptime { get; set; }

        [JsonProperty("startupTime")]
        public DateTimeOffset StartupTime { get; set; }

        [JsonProperty("instanceId")]
        public string InstanceId { get; set; }

        [JsonProperty("whrAddress")]
        public string WhrAddress { get; set; }

        /// <summary>
        /// Assigned by TryAddSettings when still null; every reader in this class checks for null
        /// first and treats a missing store as no settings.
        /// </summary>
        public PersistentData Storage { get; set; }

        /// <summary>
        /// True only when settings exist for this exact (apiId, apiInstanceId) pair and carry a
        /// non-empty ApiIpAddress; empty ids or no store give false.
        /// </summary>
        public bool IsInitialized(string apiId, string apiInstanceId)
        {
            if (string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(apiId) || Storage == null)
            {
                return false;
            }

            return Storage.ApiSettings.TryGetValue((apiId, apiInstanceId), out var apiSettings) && !string.IsNullOrEmpty(apiSettings.ApiIpAddress);
        }

        /// <summary>
        /// Collects the settings of every instance of one API by filtering the composite keys on
        /// apiId and looking each one up through the two-argument overload; returns null, not an
        /// empty list, when the id is empty, no store exists or no instance matches.
        /// </summary>
        public List<Settings> GetSettings(string apiId)
        {
            if (string.IsNullOrEmpty(apiId))
            {
                Log.Error("No settings found ; apiId is null or empty");

                return null;
            }

            if (Storage == null)
            {
                return null;
            }

            var keys = Storage.ApiSettings.Keys.Where(t => t.apiId == apiId).ToList();

            if (keys.Count == 0)
            {
                return null;
            }

            var result = new List<Settings>();

            foreach (var key in keys)
            {
                var v = GetSettings(key.apiId, key.apiInstanceId);

                if (v != null)
                {
                    result.Add(v);
                }
            }

            return result;
        }

        public Settings GetSettings(string apiId, string apiInstanceId)
        {
            if (string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(apiId) || Storage == null)
            {
                Log.Error("No settings found for API " + apiId + "; apiId or apiInstanceId is null or empty; or no settings stored");

                return null;
            }

            return Storage.ApiSettings.TryGetValue((apiId, apiInstanceId), out var apiSettings) ? apiSettings : null;
        }

        public bool TryRemoveSettings(string apiId, string apiInstanceId)
        {
            if (string.IsNullOrEmpty(apiInstanceId) || string.IsNullOrEmpty(apiId))
            {
                Log.Error("Settings removal for API " + apiId + " failed; apiId or apiInstanceId is null or empty.");

                return false;
            }

            if (Storage == null)
            {
                return false;
            }

            return Storage.ApiSettings.TryRemove((apiId, apiInstanceId), out _);
        }

        /// <summary>
        /// Stores settings under an instance id equal to their ApiIpAddress. If that address is
        /// empty, it is first copied from the Host of the definition registered for apiId, which
        /// changes the caller's object; e.g. an empty address with Definitions[apiId].Host = H
        /// stores under (apiId, H). With neither address it logs and returns false.
        /// </summary>
        public bool TryAddSettings(string apiId, Settings setting)
        {
            if (string.IsNullOrEmpty(apiId))
            {
                Log.Error("Can't add settings; apiId is null or empty");

                return false;
            }

            RestAPI swaggerAddress = null;

            if (string.IsNullOrEmpty(setting.ApiIpAddress) && Definitions.TryGetValue(apiId, out swaggerAddress))
            {
                setting.ApiIpAddress = swaggerAddress.Host;
            }

            if (string.IsNullOrEmpty(setting.ApiIpAddress))
            {
                Log.Error("No IP address for provided central server defs " + swaggerAddress?.Description + " settings of apiId " + apiId);

                return false;
            }

            return TryAddSettings(apiId, setting.ApiIpAddress, setting);
        }

        /// <summary>
        /// Stores or replaces the settings for the pair; an existing entry under the same key is
        /// overwritten.
        /// </summary>
        public bool TryAddSettings(string apiId, string apiInstanceId, Settings setting)
        {
            if (string.IsNullOrEmpty(apiId) || string.IsNullOrEmpty(apiInstanceId) || setting == null)
            {
                Log.Error("Can't add settings; apiId or apiInstanceId or setting is null or empty");

                return false;
            }

            if (string.IsNullOrEmpty(setting.ApiIpAddress))
            {
                Log.Error("No web address for provided Settings of API " + apiId);

                return false;
            }

            if (Storage == null)
            {
                Storage = new PersistentData();
            }

            Storage.ApiSettings[(apiId, apiInstanceId)] = setting;

            return true;
        }

        public RestAPI GetApiDefinitions(string apiId)
        {
            Definitions.TryGetValue(apiId, out var defs);

            return defs;
        }

        /// <summary>
        /// Returns null when the API is unknown; otherwise returns whatever the definition's own
        /// GetMessageDef gives for msgId.
        /// </summary>
        public ReqRespDefinition GetMsgDefinitions(string apiId, string msgId)
        {
            if (!Definitions.TryGetValue(apiId, out var defs))
            {
                return null;
            }

            var result = defs.GetMessageDef(msgId);

            return result;
        }

        public bool AddApiDefs(string apiId, RestAPI defs)
        {
            if (string.IsNullOrEmpty(apiId) || defs == null)
            {
                return false;
            }

            Definitions[apiId] = defs;

            return true;
        }

        /// <summary>
        /// Groups stored instance ids by API id and serializes the map; e.g. keys (A,1), (A,2),
        /// (B,1) give A: [1, 2] and B: [1]. With no store the map is empty, but JSON is still
        /// produced.
        /// </summary>
        public string GetApiInstancesInfo()
        {
            var inst = new Dictionary<string, List<string>>();

            var keys = Storage?.ApiSettings.Keys;

            if (keys != null)
            {
                foreach (var key in keys)
                {
                    if (inst.TryGetValue(key.apiId, out var lst))
                    {
                        lst.Add(key.apiInstanceId);
                    }
                    else
                    {
                        inst[key.apiId] = new List<string> { key.apiInstanceId };
                    }
                }
            }

            var result = MessageSerializer<ApiInstancesInfo>.SerializeToJson(new ApiInstancesInfo() { Protocols = inst });

            return result;
        }

        /// <summary>
        /// Replaces rather than duplicates: an entry with the same CertificateType and
        /// ComponentConnectedTo is removed and the new one is appended at the end.
        /// </summary>
        public void AddCertificateData(CertificateData certificateData)
        {
            var existingCertificates = restCertificateDataList.FirstOrDefault(x =>
                x.CertificateType == certificateData.CertificateType
                && x.ComponentConnectedTo == certificateData.ComponentConnectedTo);

            if (existingCertificates != null)
            {
                restCertificateDataList.Remove(existingCertificates);
            }

            restCertificateDataList.Add(certificateData);
        }

        public List<CertificateData> GetCertificateList()
        {
            return restCertificateDataList;
        }
    }
}
