/*
 * Serialized shape of the webhook subscriber map, from subscriber id to access token.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    using System.Collections.Concurrent;

    public class WhrPersistentData
    {
        public ConcurrentDictionary<string, string> Subscribers { get; set; }
    }
}
