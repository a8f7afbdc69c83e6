/*
 * An MQTT API is a set of message definitions keyed by message ID. It is loaded from a serialized
 * blob only after the blob's SHA-256 digest matches an expected Base64 hash. Lookups return a
 * definition by ID, the first publish definition with a given request-processing flag, or all
 * subscribe definitions. Merge folds another API's definitions into this one, adds new IDs, joins
 * notifications for matching subscribe definitions, and throws on null or conflicting entries.
 */
using System.Reflection;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities.Definitions;
using Dratavo.IoT.Protocols.Utilities.PACommon;
using Dratavo.IoT.Protocols.Utilities.PADefinitions;
using System.Security.Cryptography;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt.Utilities;

public class MqttApi : BaseApiDefinitions<MessageDefinition>
{
    private static readonly ILogWrapper Log = GlobalLogManager.CreateLogWrapper(MethodBase.GetCurrentMethod()!.DeclaringType!);

    public AuthorizationType AuthorizationType { get; set; }

    public string? Description { get; set; }

    public string? DeviceType { get; set; }

    public string DefinitionsContentType { get; set; } = "application/json";


    /// <summary>
    /// Hashes the whole array and compares it byte by byte with the decoded hashval. On a mismatch
    /// it logs and returns null. A malformed Base64 hashval makes Convert.FromBase64String throw.
    /// </summary>
    public static MqttApi? LoadPADef(byte[] data, string hashval)
    {

        SHA256 sha256 = SHA256.Create();
        byte[] hash = sha256.ComputeHash(data, 0, data.Length);
        byte[] hashb = Convert.FromBase64String(hashval);

        // Compare hashes
        if (!hash.SequenceEqual(hashb))
        {
            Log.Error("Corrupt data file, sha mismatch.");
            return null;
        }

        return (MqttApi?)SerializationHelper.Deserialize(data, typeof(MqttApi));
    }

    public MessageDefinition? GetMessageDef(string msgId)
    {
        return MessageDefinitionsById.TryGetValue(msgId, out var value) ? value : null;
    }

    /// <summary>
    /// Returns the first match in the enumeration order of MessageDefinitionsById, or null when no
    /// publish definition has the flag.
    /// </summary>
    public MessageDefinition? GetPublishMessageDef(RequestProcessingFlag flag)
    {
        foreach (var mdef in MessageDefinitionsById.Values)
        {
            if (mdef.MessageType != MessageType.Publish)
            {
                continue;
            }

            switch (mdef)
            {
                case PublishDefinition pdef:
                    if (pdef.RequestProcessing == flag)
                    {
                        return mdef;
                    }
                    break;
            }
        }
        return null;
    }

    public IEnumerable<SubscribeDefinition> GetSubscribeDefinitions()
    {
        // Both the message type and the runtime type are checked, so the cast cannot fail.
        return MessageDefinitionsById.Values.Where(m => m.MessageType == MessageType.Subscribe && m is SubscribeDefinition).Select(m => (SubscribeDefinition) m);
    }

    /// <summary>
    /// Mutates and returns this instance and only reads the argument. A throw partway through
    /// leaves the keys already processed merged in.
    /// </summary>
    public MqttApi Merge(MqttApi api)
    {
        foreach (var key in api.MessageDefinitionsById.Keys)
        {
            if (api.MessageDefinitionsById[key] == null)
            {
                throw new Exception("The definition " + key + " is null.");
            }

            if (MessageDefinitionsById.ContainsKey(key) == false)
            {
                MessageDefinitionsById[key] = api.MessageDefinitionsById[key];
            }
            else
            {
                if (api.MessageDefinitionsById[key] is SubscribeDefinition sdef)
                {
                    // An existing entry with the same ID must also be a SubscribeDefinition that
                    // passes Compare. Its notifications and alert IDs are then unioned in place,
                    // so duplicates are not added.
                    if (MessageDefinitionsById[key] is not SubscribeDefinition sd || !sdef.Compare(sd))
                    {
                        throw new Exception("Subscribe definition " + sdef.Name + " has two instances with same message IDs but different attributes or types.");
                    }
                    sd.Notifications = sd.Notifications.Union(sdef.Notifications).ToList();
                    sd.AlertIdFilter.UnionWith(sdef.AlertIdFilter);
                }
                else if (!Equals(api.MessageDefinitionsById[key], MessageDefinitionsById[key]))
                {
                    throw new Exception("There are two instances of definition " + api.MessageDefinitionsById[key].Name + " that have the same message IDs but different attributes or types.");
                }
            }

        }

        return this;
    }

    public string Serialize() => SerializationHelper.Serialize(this);
}
