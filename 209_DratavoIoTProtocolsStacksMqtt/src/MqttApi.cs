/*
 * Describes one MQTT API as a serialisable object: its identity, device type, authorization type
 * and a dictionary of message definitions keyed by message id. LoadPADef rebuilds an instance from
 * bytes only after their SHA-256 digest matches a given Base64 hash. The lookup methods then
 * search the loaded Definitions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using log4net;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Definitions;
using Dratavo.IoT.Protocols.Utilities.PACommon;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    /// <summary>
    /// Definition of an MQTT API.
    /// </summary>
    [KnownType(typeof(PublishDefinition))]
    [KnownType(typeof(SubscribeDefinition))]
    [KnownType(typeof(CancelObserveDefinition))]
    [KnownType(typeof(NotifyDefinition))]
    [KnownType(typeof(ObserveDefinition))]
    public class MqttApi
    {
        public const string JSONCONTENTTYPE = "application/json";

        public string ApiVersion { get; set; }

        public AuthorizationType AuthorizationType { get; set; }

        public Dictionary<string, MessageDefinition> Definitions { get; set; }

        public string DefinitionsContentType { get; set; } = JSONCONTENTTYPE;

        public string Description { get; set; }

        public string DeviceType { get; set; }

        public string Id { get; set; }

        /// <summary>
        /// Loads and verifies the content of Mqtt API.
        /// </summary>
        public static MqttApi LoadPADef(byte[] data, string hashval)
        {
            var sha = new SHA256Managed();

            // The digest covers the whole buffer and is compared byte by byte with the decoded
            // Base64 hash. A hash string that is not valid Base64 throws FormatException instead
            // of returning null.
            var value = sha.ComputeHash(data, 0, data.Length);
            var loadedValue = Convert.FromBase64String(hashval);
            if (!value.SequenceEqual(loadedValue))
            {
                Log.Error("Corrupt data file, sha mismatch.");
                return null;
            }

            // Deserialisation runs only on data whose digest matched, and the result is cast to
            // MqttApi.
            return (MqttApi)data.Deserialize(typeof(MqttApi));
        }

		/// <summary>
		/// Finds messages with the specified message ID from the Mqtt API.
		/// </summary>
		public MessageDefinition GetMessageDef(string msgId)
        {
            MessageDefinition msgValue;
            // Returns null for an unknown id, while a null msgId makes TryGetValue throw
            // ArgumentNullException.
            if (!this.Definitions.TryGetValue(msgId, out msgValue))
            {
                return null;
            }

            return msgValue;
        }


        /// <summary>
        /// Finds publish messages with the specified value from the Mqtt API.
        /// </summary>
        public MessageDefinition GetPublishMessageDef(RequestProcessingFlag flag)
        {
            // Scans the definitions and returns the first publish definition whose
            // RequestProcessing equals flag, or null if none does. Dictionary order is not
            // defined, so when several match, which one is returned is not fixed.
            foreach (var definition in this.Definitions.Values)
            {
                if (definition.MessageType != MessageType.Publish)
                    continue;

                // An entry whose MessageType is Publish but which is not a PublishDefinition is
                // skipped by the null check.
                var def = definition as PublishDefinition;
                if (def != null && def.RequestProcessing == flag)
                {
                    return definition;
                }
            }
            return null;
        }

		static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
