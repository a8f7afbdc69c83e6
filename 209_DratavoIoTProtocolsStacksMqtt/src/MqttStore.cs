/*
 * Persists a PersistentData object to a fixed file, MqttStore.dat, in the settings folder, using
 * the ObjectPersister base class's Write and Read.
 */
using System.IO;
using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Protocols.Stacks.Mqtt
{
    public class MqttStore : ObjectPersister
    {
        public MqttStore() : base(GetPath())
        {
        }

        public void Save(PersistentData data)
        {
            Write(data);
        }

        public PersistentData Load()
        {
            return Read<PersistentData>();
        }

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "MqttStore.dat");
        }
    }
}
