/*
 * Hosts the Hue light simulator as an OWIN web server, runs it either from the console or as a
 * Windows service, and installs it as a service. Main sets the invariant culture and reads
 * Configuration from the arguments. Before any server starts, it fills the DeviceInfo instance
 * from GetInstance, either from the configured device types or from a previously saved JSON file.
 * The web host then serves requests. When the console user quits or the service stops, the device
 * dictionary can be written back to JSON. Configs is static and must be assigned in Main before
 * OnStart, RunAsConsole or SaveDeviceInfoToFile read it.
 */
using Dratavo.Connect.Common;
using Dratavo.IoT.Simulators.Hue.Config;
using Dratavo.IoT.Simulators.Hue.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Globalization;
using System.IO;
using System.ServiceProcess;
using System.Reflection;

using log4net;

using Newtonsoft.Json;

using Microsoft.Owin.Hosting;

namespace Dratavo.IoT.Simulators.Hue
{
    /// <summary>
    /// RunInstaller(true) lets installer tools find this class in the assembly and register the
    /// service it describes.
    /// </summary>
    [RunInstaller(true)]
    public class HueSimulatorServiceInstaller : Installer
    {
        public HueSimulatorServiceInstaller()
        {
            var spi = new ServiceProcessInstaller();
            var si = new ServiceInstaller();

            // set the privileges
            spi.Account = ServiceAccount.LocalSystem;
            // LocalSystem is a built-in account, so no user name or password is given.
            spi.Username = null;
            spi.Password = null;

            si.DisplayName = "DRATAVO Connect - Simulator - HueLight";
            si.ServiceName = "SOTICONNECTSIMHUE";
            si.Description = "DRATAVO Connect HueLight Simulator";
            si.StartType = ServiceStartMode.Automatic;
            // The service starts automatically at boot, but after the other automatic services.
            si.DelayedAutoStart = true;

            Installers.Add(spi);
            Installers.Add(si);
        }
    }

    /// <summary>
    /// Acts as the ServiceBase instance when running as a service; the console path uses only its
    /// static members.
    /// </summary>
    public class Program : ServiceBase
    {  
        public static Configuration Configs { get; set; }
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private static readonly DeviceInfo DeviceInfoInstance = DeviceInfo.GetInstance();

        protected override void OnStart(string[] args)
        {
            // In service mode the web server starts here, using the URL that Main has already
            // loaded into Configs.
            WebApp.Start<Startup>(url: Configs.ServerUrl);
        }

        protected override void OnStop()
        {
            // Devices are written out only if SaveDeviceInfoOnStop is set.
            SaveDeviceInfoToFile();
        }

        private static void Main(string[] args)
        {
            Log.Info("-----------Hue Light Simulator is Starting...");

            // Setting the invariant culture as the default for new threads keeps number and text
            // formatting, such as decimal separators, independent of the machine's locale.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.DefaultThreadCurrentUICulture = CultureInfo.InvariantCulture;

            //load congurations from file or console arguments
            Configs = new Configuration(args);

            // Device data has to exist before the server starts. LoadDataOnStart chooses between
            // restoring the JSON file at LoadDataDirectory and creating devices from the config
            // section.
            if (!Configs.LoadDataOnStart)
            {
                //Initailize new Devices
                InitializeNewDevices(Configs.DeviceConfigSection);
            }
            else
            {
                //load devices from file
                LoadDeviceFromFile();
            }

            //Decide start as Console Application or Service Application
            if (ProgramUtilities.ShouldRunAsConsole())
            {
                RunAsConsole();
            }
            else
            {
                // The using block disposes the service object once RunAsService returns.
                using (var service = new Program())
                {
                    ProgramUtilities.RunAsService(service);
                }
            }
        }

        private static void RunAsConsole()
        {
            try
            {
                // Disposing the host stops the web server, so devices are saved inside the using
                // block while the server is still up.
                using (WebApp.Start<Startup>(url: Configs.ServerUrl))
                {
                    ProgramUtilities.OutputStartupSuccessfulFlag();

                    Log.Info("Device Simulator started and hosted in " + Configs.ServerUrl);

                    string quit = null;

                    // The loop ends when the user types exactly 'quit', or when ReadLine returns
                    // null because input has ended, as with a closed or redirected stdin.
                    do
                    {
                        Console.WriteLine("To quit, type 'quit'.");
                        quit = Console.ReadLine();
                    } while (quit != null && quit != "quit");

                    SaveDeviceInfoToFile();
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                // Rethrowing after logging lets the failure still end the process, and a bare
                // throw keeps the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Load devices from local file if it's loaded before
        /// </summary>
        private static void LoadDeviceFromFile()
        {
            using (var jsonFile = new StreamReader(Configs.LoadDataDirectory))
            {
                // The file must hold a JSON object with string keys and DimmableLight values, read
                // with the same serializer settings that SaveDeviceInfoToFile uses.
                var deviceDic = JsonConvert.DeserializeObject<Dictionary<string, Models.Huelight.DimmableLight>>(jsonFile.ReadToEnd(), Configs.JsonSerializerSettings);
                DeviceInfoInstance.LoadDevices(deviceDic);
            }
        }

        /// <summary>
        /// Update devices information according to config file
        /// </summary>
        /// <param name="deviceConfigSection"></param>
        private static void InitializeNewDevices(DeviceConfigSection deviceConfigSection)
        {
            Random random = new();
            // A null StartIndex falls back to 0.
            int startIndex = Configs.StartIndex ?? default;
            
            for (int deviceTypeIndex = 0; deviceTypeIndex < deviceConfigSection.DeviceTypes.Count; deviceTypeIndex++)
            {
                DeviceElement device = deviceConfigSection.DeviceTypes[deviceTypeIndex];
                // A false result is only logged, so an unsupported type name skips that entry and
                // the loop goes on with the next device type.
                bool isSuccessful = DeviceInfoInstance.InitializeDeviceType(device.Name, device.Number, random, startIndex);
                if (!isSuccessful)
                {
                    Log.Error("Device Type " + device.Name + " is not supported by the device simulator!");
                }
                else
                {
                    Log.Debug(String.Format("+ {0} {1}", device.Number, device.Name));
                }
            }
        }

        /// <summary>
        /// Save all existing device information in Json Format to local files and override files if needed
        /// </summary>
        private static void SaveDeviceInfoToFile()
        {
            if (Configs.SaveDeviceInfoOnStop)
            {
                var deviceDic = DeviceInfoInstance.GetDevices();
                var deviceDicToStr = JsonConvert.SerializeObject(deviceDic, Configs.JsonSerializerSettings);
                // WriteAllText creates the file, or replaces its whole content if it already
                // exists.
                File.WriteAllText(Configs.SaveDeviceInfoDirectory, deviceDicToStr);
            }
        }
    }
}
