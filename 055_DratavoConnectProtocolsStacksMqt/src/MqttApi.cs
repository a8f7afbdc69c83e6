/*
 * Holds MQTT message definitions keyed by message ID, plus content type, authorization and device
 * metadata. LoadPADef deserializes a set only after its SHA-256 hash matches a supplied base64
 * value. Sets can be queried for single, publish or subscribe definitions, merged with another
 * set, and serialized back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.Connect.Protocols.Utilities.PACommon;
using Dratavo.Connect.Protocols.Utilities.PADefinitions;

namespace Dratavo.Connect.Protocols.Stacks.Mqtt.Utilities;

public class MqttApi : BaseApiDefinitions<MessageDefinition>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod().DeclaringType);

    public string DefinitionsContentType { get; set; } = "application/json";
    public AuthorizationType AuthorizationType { get; set; }
    public string Description { get; set; }
    public string DeviceType { get; set; }

    public MqttApi()
    {
    }

    /// <summary>
    /// Load the SERVER API Definition from the serialized data, and ensure that the SHA-256 hash of
    /// the data matches the supplied base64 hash.
    /// </summary>
    public static MqttApi LoadPADef(byte[] data, string hashval)
    {
        // The hash covers the whole buffer, and a malformed base64 hashval makes
        // Convert.FromBase64String throw rather than return null.
        byte[] computedhash = SHA256.Create().ComputeHash(data, 0, data.Length);
        byte[] suppliedhash = Convert.FromBase64String(hashval);

        // Any differing byte, or a supplied hash that is not 32 bytes long, fails the comparison
        // and yields null.
        if (!(computedhash.SequenceEqual(suppliedhash)))
        {
            Log.Error("Corrupt data file, sha mismatch.");
            return null;
        }

        return (MqttApi)SerializationHelper.Deserialize(data, typeof(MqttApi));
    }

    public MessageDefinition GetMessageDef(string msgId)
    {
        // An unknown ID gives null instead of throwing.
        return MessageDefinitionsById.TryGetValue(msgId, out MessageDefinition retVal) ? retVal : null;
    }

    /// <summary>
    /// Find a Publish request message definition whose processing status is the one specified.
    /// </summary>
    public MessageDefinition GetPublishMessageDef(RequestProcessingFlag flag)
    {
        // The first match in dictionary enumeration order wins when several publish definitions
        // share the flag.
        foreach (MessageDefinition msgdef in MessageDefinitionsById.Values)
        {
            if (msgdef.MessageType == MessageType.Publish && msgdef is PublishDefinition pubdef)
            {
                if (pubdef.RequestProcessing == flag)
                {
                    return msgdef;
                }
            }
        }

        return null;
    }

    /// All the user defined subscribe messages from the Api
    public IEnumerable<SubscribeDefinition> GetSubscribeDefinitions()
    {
        return MessageDefinitionsById.Values.Where(m => m.MessageType == MessageType.Subscribe && m is SubscribeDefinition).Select(m => (SubscribeDefinition)m);
    }

    public MqttApi Merge(MqttApi api)
    {
        // Keys new to this instance are added by reference. The first null or conflicting
        // definition throws, and definitions merged before it stay in place.
        foreach (var defKey in api.MessageDefinitionsById.Keys)
        {
            if (api.MessageDefinitionsById[defKey] == null)
            {
                throw new Exception("The definition " + defKey + " is null.");
            }

            if (!MessageDefinitionsById.ContainsKey(defKey))
            {
                MessageDefinitionsById[defKey] = api.MessageDefinitionsById[defKey];
            }
            else
            {
                if (api.MessageDefinitionsById[defKey] is SubscribeDefinition newDef)
                {
                    // A subscribe definition merges only with an existing subscribe definition for
                    // which Compare returns true.
                    if (!(MessageDefinitionsById[defKey] is SubscribeDefinition oldDef && newDef.Compare(oldDef)))
                    {
                        throw new Exception($"Subscribe definition {newDef.Name} has two instances with same message IDs but different attributes or types.");
                    }

                    //Merge Notifications & alert filter lists without duplicates
                    oldDef.Notifications = oldDef.Notifications.Union(newDef.Notifications).ToList();
                    // oldDef is changed in place, so the stored definition gains the other set's
                    // notifications and alert IDs.
                    oldDef.AlertIdFilter.UnionWith(newDef.AlertIdFilter);
                }
                else if (!Equals(api.MessageDefinitionsById[defKey], MessageDefinitionsById[defKey]))
                {
                    throw new Exception($"There are two instances of definition {api.MessageDefinitionsById[defKey].Name} that have the same message IDs but different attributes or types.");
                }
            }
        }

        // Returning this allows chaining, as in a.Merge(b).Merge(c).
        return this;
    }

    public string Serialize()
    {
        return SerializationHelper.Serialize(this);
    }
}
