using System;
using System.IO;
using Newtonsoft.Json;
using Dratavo.IoT.NetStandardCommon.Logging;

namespace Dratavo.IoT.NetStandardCommon.LocalSettings
{
    /// <summary>
    /// Stores the current Component ID.
    /// Each component should be assigned a unique ID which stays persistent.
    /// </summary>
    public class ComponentIdStore : ObjectPersister
    {
        public static string FileName = "ComponentIdStore.dat";

        public ComponentIdStore(ILogWrapper log) : base(GetPath(), null, log)
        {
        }

        public ComponentIdStore(string componentSettingSubFolder, ILogWrapper log) : base(GetPath(componentSettingSubFolder), null, log) { }

        public string GetComponentId()
        {
            var id = this.Read<string>();
            if (id == null)
            {
                id = Guid.NewGuid().ToString();
                this.Write(id);
            }

            return id;
        }
        
        /// <summary>
        ///   Gets the component ID, if the ID Store exists
        /// </summary>
        public static string GetComponentIdIfStoreExists(string componentSettingSubFolder, ILogWrapper log)
        {
            try
            {
                var path = GetPath(componentSettingSubFolder);

                if (!File.Exists(path))
                {
                    log.Debug("No component ID store found at " + path);

                    return null;
                }

                var id = JsonConvert.DeserializeObject<string>(File.ReadAllText(path));

                if (!Guid.TryParse(id, out var guid))
                {
                    log.Warn("Component ID " + id + " read from component ID store at " + path + " is not a GUID");

                    return null;
                }

                return id;
            }
            catch (Exception e)
            {
                log.Error("Exception when getting component ID from store", e);
            }

            return null;
        }

        private static string GetPath(string componentSettingSubFolder = null) => Path.Combine(Paths.GetPathSettingsForConnectService(componentSettingSubFolder), FileName);
    }
}
