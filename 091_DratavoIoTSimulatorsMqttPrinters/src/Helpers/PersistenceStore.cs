/*
 * Saves and loads a PersistentData object through the inherited ObjectPersister Write and Read
 * calls. The object is bound to a file named PersistenceStore.dat inside the folder returned by
 * Paths.GetPathSettings.
 */
using Dratavo.IoT.Common.LocalSettings;
using System.IO;
using System.Reflection;

namespace Dratavo.IoT.Simulators.Mqtt.Printers.Helpers
{
    public class PersistenceStore : ObjectPersister
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// GetPath is static because the base constructor runs before any instance exists; it is
        /// called again for each log message.
        /// </summary>
        public PersistenceStore() : base(GetPath())
        {
        }

        public void Save(PersistentData data)
        {
            Log.Info("Saving persistent data to " + GetPath());
            base.Write(data);
        }

        public PersistentData Load()
        {
            Log.Info("Loading persistent data from " + GetPath());
            return Read<PersistentData>();
        }

        private static string GetPath()
        {
            return Path.Combine(Paths.GetPathSettings(), "PersistenceStore.dat");
        }
    }
}
