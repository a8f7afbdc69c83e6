namespace Dratavo.IoT.Protocols.Stacks.Rest.Webhook
{
    using System.IO;
    using Common.LocalSettings;

    /// <summary>
    /// Store and load DataStore
    /// Stores a serialized file of whr subscribers store.
    /// </summary>
    public class WhrMessageHubStore : ObjectPersister
    {
        /// <summary>
        /// Backs the MessageHub subscribers with WhrMessageHubStore.dat in the settings directory,
        /// saved as one whole object.
        /// </summary>
        public WhrMessageHubStore() : base(GetPath())
        {
        }

        public void Save(WhrPersistentData data)
        {
            Write(data);
        }

        public WhrPersistentData Load()
        {
            return Read<WhrPersistentData>();
        }

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "WhrMessageHubStore.dat");
        }
    }
}
