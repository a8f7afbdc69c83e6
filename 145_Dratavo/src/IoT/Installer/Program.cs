/*
 * Starts the installer UI. It configures logging, then loads the installer payload from the
 * running assembly or from a file named on the command line, then reads the installer
 * configuration. Next it hands the configuration and encryptor to BaseInstallForm's static members
 * and runs the Welcome screen as the main form. A payload failure shows a message and returns
 * before any form exists; a configuration failure shows a message and rethrows.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using Serilog;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Screens;
using Dratavo.IoT.Common.Logging;

namespace Dratavo.IoT.Installer
{
    internal static class Program
    {
        private static readonly ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

        [STAThread]
        public static void Main(String[] args)
        {
            // Configured first so every later step, including payload loading, is logged.
            SerilogHelper.ConfigureFromStandaloneJsonFile("serilog.InstallerUI.json");
            Log.Information("--------- Installer UI Launched");
            Log.Information("{ArgsLength} Args passed in: {S}", args.Length, string.Join(" ", args));

            var payload = new EmbeddedResourceManager();//the metadata, sub-installers, and other resources within this installer package are accessible through here
            if (args.Length > 0)//the debugger will give one optional arg, whereas for release builds we use the argument to point at the file containing an alternative payload
            {
                var alternativeAssemblyPath = args[0];
                Log.Information("Attempting to use custom payload from file {AssemblyPayload}", alternativeAssemblyPath);
                // The file must both load and be a full installer; otherwise the run stops here.
                if (payload.TryLoadAssemblyFromFile(alternativeAssemblyPath) && payload.IsFullInstaller)
                {
                    Log.Information("using explicit payload file: {AssemblyPayload}", alternativeAssemblyPath);
                }
                else
                {
                    var message = $"Attempted to use explicit payload file ({alternativeAssemblyPath}) but failed to load and use the assembly";
                    Log.Error(message);
                    MessageBox.Show(message, "Payload error");
                    return;
                }

                if (args.Length > 1)//optional, purely for testing, override the embedded version to something else
                {
                    var overrideVersion = args[1];
                    var originalVersion = payload.BuildInfo.GetProductVersionForLicensing();
                    payload.Debug_OverrideEmbeddedVersion(overrideVersion);
                    var newVersion = payload.BuildInfo.GetProductVersionForLicensing();
                    // Logging both versions records whether the override took effect.
                    Log.Information("Overriding embedded version of {Before} to {After}", originalVersion, newVersion);
                }
            }
            else if (!payload.TryLoadEntryAssembly() || !payload.IsFullInstaller)
            {
                var message = "Internal payload not found or invalid";
                Log.Error(message);
                MessageBox.Show(message, "Payload error");
                return;
            }

            InstallerConfigs installConfigs;
            try
            {
                installConfigs = new InstallerConfigs();
                installConfigs.EmbeddedResources = payload;
                installConfigs.InitializeFromConfigFile();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "problem reading configuration file");
                MessageBox.Show(ex.Message, "Connect Setup Encountered a Problem");
                // Rethrown after the message so the process ends with the original exception.
                throw;
            }

            InstallerEncryptor installerEncryptor = new InstallerEncryptor();

            // These visual settings must be applied before the first window is created;
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.SetDefaultFont(new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular));

            // Assigned before Welcome.Instance is first touched below, so screens can read them.
            BaseInstallForm.InstallerConfigs = installConfigs;
            BaseInstallForm.InstallerEncryptor = installerEncryptor;
            BaseInstallForm.DefaultSpaceRequired = System.Configuration.ConfigurationSettings.AppSettings["DefaultSpaceRequired"];

            try
            {
                // On the first screen this only clears the shared first-load flag, so later
                // screens take the saved bounds.
                Welcome.Instance.LoadUIState();
                Application.Run(Welcome.Instance);
            }
            catch (Exception ex)
            {
                // Errors that escape the message loop are logged and shown rather than rethrown,
                // so the exit log line still runs.
                Log.Error(ex, string.Empty);
                MessageBox.Show(ex.Message, "Connect Setup Encountered a Problem");
            }
            finally
            {
                // Runs whether the UI ended normally or with an error.
                BaseInstallForm.ClonePackage?.Dispose();
            }

            Log.Information("Installer UI Exit.");
        }
    }
}
