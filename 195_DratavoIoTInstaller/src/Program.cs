using System;
using System.Linq;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Screens;
using log4net;
using log4net.Config;

namespace Dratavo.IoT.Installer
{
    static class Program
    {
        private static readonly ILog Log = LogManager.GetLogger("Installer");

        [STAThread]

        /// <summary>
        /// Main installer UI entry function
        /// </summary>
        public static void Main(string[] args)
        {
            // Setup logging.
            XmlConfigurator.Configure();
            Log.Info("--------- Installer UI Launched");
            Log.Info($"{args.Length} Args passed in: {String.Join(" ",args)}");

            // Read configs from file.
            InstallerConfigs ic;
            try
            {
                ic = new InstallerConfigs();
                ic.InitializeFromConfigFile();
            }
            catch (Exception e)
            {
                Log.Error("problem reading configuration file", e);
                // Rethrown, so a bad configuration file ends startup with no message box.
                throw;
            }

            // Look for embeded resources
            if (args.Length == 1)
            {
                // command line argument is given. e.g. primary(first) argument give privileged args file name
                // see if it is a payload file
                String fileName = args[0];
                Log.Warn("Attempting to use custom payload from file " + fileName);
                // confirm it is a signed assembly
                EmbeddedResourceReader er = new EmbeddedResourceReader();
                if (er.TryLoadAssemblyFromFile(fileName))
                {
                    Log.Warn("using explicit payload file: " + fileName);
                    // either use the file src if successfull, or bail
                    ic.EmbeddedResources = er;
                }
                else
                {
                    string msg = $"Attempted to use explicit payload file ({fileName}) but failed to load and use the assembly";
                    Log.Error(msg);
                    MessageBox.Show(msg, "Payload error");
                    return;
                }
            }
            else
            {
                // check integrity of embedded resource resource
                ic.EmbeddedResources = new EmbeddedResourceReader();
                if (!ic.EmbeddedResources.TryLoadEntryAssembly())
                {
                    // bail
                    string msg = $"Internal payload not found or invalid";
                    Log.Error(msg);
                    MessageBox.Show(msg, "Payload error");
                    return;
                }
            }

            // These two calls must come before any window is created, so they sit ahead of the
            // first use of Welcome.Instance.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Assigned only after a payload has loaded, because the failure paths above return
            // before reaching this point.
            BaseInstallForm.InstallerConfigs = ic;

            try
            {
                // Load UI state from XML.
                Welcome.Instance.LoadUIState();

                // Start Installer UI.
                Application.Run(Welcome.Instance);
            }
            catch (Exception e)
            {
                // Errors from loading the saved state or from the running form are shown here, and
                // Main still returns normally to log the exit.
                Log.Error(e);
                MessageBox.Show(e.Message, @"Connect Setup Encountered a Problem");
            }

            Log.Info("Installer UI Exit.");
            
        }
    }
}
