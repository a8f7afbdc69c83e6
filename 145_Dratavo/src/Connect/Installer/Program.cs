using System;
using System.Configuration;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Screens;

namespace Dratavo.Connect.Installer
{
	/// <summary>
	/// Entry point of the setup wizard. It loads the payload, reads the configuration and then runs
	/// the wizard screens, starting with Welcome.
	/// </summary>
	static class Program
	{
		private static ILogger Log = new LazyLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		public static void Main(string[] args)
		{
			// Logging is configured first so that a payload or configuration failure below still
			// gets logged.
			SerilogHelper.ConfigureFromStandaloneJsonFile("serilog.InstallerUI.json");

			Log.Information("--------- Installer UI Launched");

			Log.Information("{ArgsLength} Args passed in: {S}", args.Length, String.Join(" ", args));

			EmbeddedResourceManager embeddedResources = new EmbeddedResourceManager();
			// When a payload path is passed as the first argument, the embedded payload is never
			// tried. A file that fails to load or is not a full installer ends the run with no
			// fallback.
			if (args.Length > 0)
			{
				// if the execution assembly is passed in as a parameter, we load that.
				string customPayloadFile = args[0];
				Log.Information("Attempting to use custom payload from file {AssemblyPayload}", customPayloadFile);
				var payloadSucceeded = embeddedResources.TryLoadAssemblyFromFile(customPayloadFile);
				if (payloadSucceeded && embeddedResources.IsFullInstaller)
				{
					Log.Information("using explicit payload file: {AssemblyPayload}", customPayloadFile);
				}
				else
				{
					string s = "Attempted to use explicit payload file (" + customPayloadFile + ") but failed to load and use the assembly";
					Log.Error(s);
					MessageBox.Show(s, "Payload error");
					return;
				}

				// if there's a second argument passed in, it will override the build version
				// this is done because debugging the installer will sometimes end up using an old version and we
				// want to be able to configure everything in a version agnostic way
				if (args.Length > 1)
				{
					var productVersionString = args[1];
					var buildInfo = embeddedResources.BuildInfo;
					// The licensing version is read before and after the override only so that
					// both values can be logged.
					var beforeOverride = buildInfo.GetProductVersionForLicensing();

					embeddedResources.Debug_OverrideEmbeddedVersion(productVersionString);
					var afterOverride = buildInfo.GetProductVersionForLicensing();
					Log.Information("Overriding embedded version of {Before} to {After}", beforeOverride, afterOverride);
				}
			}
			else
			{
				// otherwise we attempt to load the embedded one
				// we don't load the embedded one if we loaded a specific one
				var attemptLoadSucceeded = embeddedResources.TryLoadEntryAssembly();
				if (!attemptLoadSucceeded || !embeddedResources.IsFullInstaller)
				{
					string s = "Internal payload not found or invalid";
					Log.Error(s);
					MessageBox.Show(s, "Payload error");
					return;
				}
			}

			InstallerConfigs installerConfigs;
			try
			{
				installerConfigs = new InstallerConfigs();
				installerConfigs.EmbeddedResources = embeddedResources;

				installerConfigs.InitializeFromConfigFile();
			}
			catch (Exception exception)
			{
				Log.Error(exception, "problem reading configuration file");
				MessageBox.Show(exception.Message, "Connect Setup Encountered a Problem");
				// The exception is rethrown after the message box, so the wizard never starts
				// without a configuration.
				throw;
			}
			InstallerEncryptor installerEncryptor = new InstallerEncryptor();

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			Application.SetDefaultFont(new System.Drawing.Font(
				new System.Drawing.FontFamily("Microsoft Sans Serif"),
				8.25f
			));

			// All forms need environmentVariables
			// All forms need security object
			BaseInstallForm.InstallerConfigs = installerConfigs;
			BaseInstallForm.InstallerEncryptor = installerEncryptor;
			BaseInstallForm.DefaultSpaceRequired = ConfigurationSettings.AppSettings["DefaultSpaceRequired"];
			try
			{

				// On the first screen this only clears firstLoad, so the designer size and
				// position are kept.
				Welcome.Instance.LoadUIState(); // The first screen
				Application.Run(Welcome.Instance);
			}
			catch (Exception exception)
			{
				Log.Error(exception, "");
				MessageBox.Show(exception.Message, "Connect Setup Encountered a Problem");
			}
			finally
			{
				// Runs on both normal and failed exit. ClonePackage stays null unless some screen
				// assigned it.
				BaseInstallForm.ClonePackage?.Dispose();
			}
			Log.Information("Installer UI Exit.");
		}
	}
}
