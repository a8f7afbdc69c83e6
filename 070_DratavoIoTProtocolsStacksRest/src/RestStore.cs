/*
 * Saves and loads PersistentData through the inherited ObjectPersister, using RestStore.dat in the
 * settings folder.
 */
using System.IO;

using Dratavo.IoT.Common.LocalSettings;

namespace Dratavo.IoT.Protocols.Stacks.Rest
{
    public class RestStore : ObjectPersister
    {
        /// <summary>
        /// GetPath is static so it can be called while the base constructor arguments are built.
        /// </summary>
        public RestStore() : base(GetPath())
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

        static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "RestStore.dat");
        }
    }
}
