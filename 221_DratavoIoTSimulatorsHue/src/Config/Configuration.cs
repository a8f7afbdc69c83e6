using System.Collections.Specialized;
using System.Configuration;
using Newtonsoft.Json;

namespace Dratavo.IoT.Simulators.Hue.Config
{
    /// <summary>
    /// The simulator's settings: the appSettings of the program's .config file and its
    /// "deviceConfig" section. A console argument key=value replaces the appSettings value of that
    /// key.
    /// </summary>
    public class Configuration
    {
        public Configuration(string[] args)
        {
            var settings = new NameValueCollection(ConfigurationManager.AppSettings);
            foreach (string arg in args)
            {
                string[] pair = arg.Split(new[] { '=' }, 2);
                if (pair.Length == 2)
                {
                    settings[pair[0]] = pair[1];
                }
            }

            ServerUrl = settings["serverUrl"];
            LoadDataOnStart = bool.TryParse(settings["loadDataOnStart"], out bool loadDataOnStart) && loadDataOnStart;
            LoadDataDirectory = settings["loadDataDirectory"];
            SaveDeviceInfoOnStop = bool.TryParse(settings["saveDeviceInfoOnStop"], out bool saveDeviceInfoOnStop) && saveDeviceInfoOnStop;
            SaveDeviceInfoDirectory = settings["saveDeviceInfoDirectory"];
            StartIndex = int.TryParse(settings["startIndex"], out int startIndex) ? startIndex : null;
            DeviceConfigSection = (DeviceConfigSection)ConfigurationManager.GetSection("deviceConfig");
            JsonSerializerSettings = new JsonSerializerSettings { Formatting = Formatting.Indented };
        }

        /// <summary>
        /// The address the web host listens on, e.g. http://127.0.0.1:8088/.
        /// </summary>
        public string ServerUrl { get; set; }

        /// <summary>
        /// True: the lights are read from the file at LoadDataDirectory; false: they are made from
        /// DeviceConfigSection.
        /// </summary>
        public bool LoadDataOnStart { get; set; }

        public string LoadDataDirectory { get; set; }

        /// <summary>
        /// True: the lights are written to the file at SaveDeviceInfoDirectory when the program stops.
        /// </summary>
        public bool SaveDeviceInfoOnStop { get; set; }

        public string SaveDeviceInfoDirectory { get; set; }

        /// <summary>
        /// The id of the first light made; null when not configured.
        /// </summary>
        public int? StartIndex { get; set; }

        public DeviceConfigSection DeviceConfigSection { get; set; }

        /// <summary>
        /// Used both to save and to load the light file.
        /// </summary>
        public JsonSerializerSettings JsonSerializerSettings { get; set; }
    }
}
