/*
 * Persists a map from string keys to ProtocolInfo in WebhookReceiverStore.dat under the settings
 * directory; Save writes it and Load reads it through the ObjectPersister base.
 */
namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    using System.Collections.Concurrent;
    using System.IO;
    using Common.LocalSettings;

    /// <summary>
    /// Stores protocols data in the local file
    /// </summary>
    public class WebhookReceiverStore : ObjectPersister
    {
        /// <summary>
        /// The file path is fixed at construction by the static GetPath.
        /// </summary>
        public WebhookReceiverStore() : base(GetPath())
        {
        }

        public void Save(ConcurrentDictionary<string, ProtocolInfo> data)
        {
            Write(data);
        }

        public ConcurrentDictionary<string, ProtocolInfo> Load()
        {
            return Read<ConcurrentDictionary<string, ProtocolInfo>>();
        }

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "WebhookReceiverStore.dat");
        }
    }
}
