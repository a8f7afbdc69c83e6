/*
 * Shared base for the installer's borderless wizard screens. Static properties hold install-wide
 * state that every screen reads and writes: configs, encryptor, clone package, the service
 * provider and several flags. Static size and position fields let each new screen open where the
 * last one was, with SaveUIState called on the outgoing screen and LoadUIState on the incoming
 * one. Screens also inherit button styling, dragging by the header band and an exit confirmation
 * on user close. Helpers open the management-service connection, pull file-store settings from its
 * database and build the installer with a dialog-backed interaction handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Serilog.Context;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Common.UserInteraction;
using Dratavo.Connect.Installer.Properties;
using Dratavo.Connect.Installer.Screens;
using Dratavo.Connect.Installer.UserInteraction;
using CertificateSubjectName = Dratavo.Connect.Common.Certificate.CertificateSubjectName;
using Thread = System.Threading.Thread;

namespace Dratavo.Connect.Installer
{
	/// <summary>Installer form base class</summary>
	/// <remarks>
	/// Inherit from Form, derive your Forms from this class.
	/// </remarks>
#pragma warning disable CA1416
	public class BaseInstallForm : Form
	{
		private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(BaseInstallForm));
		/// <summary>
		/// Created on first access to Value, and the setter allows the whole lazy instance to be
		/// replaced.
		/// </summary>
		internal static Lazy<ClusterizationService> ClusterizationService { get; set; } = new Lazy<ClusterizationService>(()=> new ClusterizationService());

		/// <summary>
		/// Computed on first read and cached in previouslyInstalledComponents, so later reads
		/// return that same list. Services and InstallerConfigs must be usable before the first
		/// read.
		/// </summary>
		internal static List<string> PreviouslyInstalledComponents =>
			previouslyInstalledComponents ??= InstallerHelper.GetAlreadyExistingComponentsSelectedForInstall(Services.GetService<IServiceInstaller>(), InstallerConfigs).Select(sne => sne.ToString()).ToList();

		protected string InstallerVersion => InstallerConfigs.EmbeddedResources.BuildInfo.GetProductVersionForLicensing();

		internal static bool IsTypicalInstall { get; set; } = true;
		internal static bool RootCertificateIsDefined { get; set; } = false;
		internal static bool FailoverHttpCertIsNotProvided { get; set; } = false;
		internal static bool FailoverManualHttpCertRequested { get; set; } = false;
		internal static bool FsHostNamesFoundInMsDb { get; set; } = false;
		internal static bool DatabaseAlreadyDefined { get; set; } = false;
		internal static bool CanDoFsCleanup { get; set; } = false;
		/// <summary>
		/// The four keys requested from the database.
		/// FetchAndApplyFileStoreSettingsFromDbIfRequired applies the results only when all four
		/// come back.
		/// </summary>
		protected readonly string[] FsSettingNames = new[] { "HostName", "PortHttps", "PortHttp", "RootFolderName" };
		protected static readonly Color ColorWarning = Color.FromArgb(253, 122, 0);
		protected static readonly Color ColorError = Color.FromArgb(224, 78, 55);
		protected static readonly Color ColorSuccess = Color.FromArgb(101, 155, 78);
		protected static readonly Color ColorBlack = Color.Black;

		private static Font fontButtons = new Font("Segoe UI Semibold", 9.25f, FontStyle.Bold);
		private static Color colorButtonBackgroundEnabled = Color.FromArgb(23, 156, 154);
		private static Color colorButtonBackgroundDisabled = Color.FromArgb(167, 177, 181);
		private static Color colorCancelBackButtonForeGround = Color.FromArgb(85, 96, 104);
		protected static Color colorGridViewBackGround = Color.FromArgb(199, 199, 199);
		private static int buttonHeight = 34;
		/// <summary>
		/// Mouse presses within 60 px of the form's top edge start a drag; presses lower down are
		/// ignored.
		/// </summary>
		private int draggableHeaderHeight = 60;

		/// <summary>
		/// Stays true until the first LoadUIState call. While it is true, a new screen keeps its
		/// designed start position; after that, screens start Manual so the saved location can be
		/// applied.
		/// </summary>
		private static bool firstLoad = true;
		/// <summary>
		/// These four statics are shared by all screens, so the last SaveUIState call decides where
		/// the next screen appears.
		/// </summary>
		private static int width;
		private static int height;
		private static int x;
		private static int y;
		private static List<string> previouslyInstalledComponents = null;

		private bool isMouseDown = false;
		private Point lastLocation;
		public const string CertPrivateKeyPasswordProtectedExtensionFilter = "Certificates|*.pfx";
		public const string CertNoPrivateKeyExtensionFilter = "Certificates|*.cer;*.cert;*.crt;*.der;*.pem;*.pfx|All Files|*.*";

		/// <summary>
		/// The first screen is constructed while firstLoad is still true, so only that screen uses
		/// its own StartPosition.
		/// </summary>
		protected BaseInstallForm()
		{
			if (!firstLoad)
			{
				StartPosition = FormStartPosition.Manual;
			}

			// Every screen gets the close-confirmation handler, so closing any one of them goes
			// through MaybeExit.
			FormClosing += FormIsClosing;
			DoubleBuffered = true;
		}

		internal static InstallerConfigs InstallerConfigs { get; set; }
		internal static string DefaultSpaceRequired { get; set; }
		internal static InstallerEncryptor InstallerEncryptor { get; set; }
		internal static string BossMsHostName { get; set; }

		internal static string WHRHostAddress;
		internal static ClonePackage ClonePackage { get; set; }

		/// <summary>
		/// Call this on the outgoing screen before the next one runs LoadUIState, otherwise the
		/// next screen gets stale or zero size and position.
		/// </summary>
		internal void SaveUIState()
		{
			width = Width;
			height = Height;
			x = Location.X;
			y = Location.Y;
		}
		internal void LoadUIState()
		{
			Log.Debug($"Load Panel: {this}");
			// The first call only clears the flag and keeps the form's own size and location,
			// since nothing has been saved yet.
			if (firstLoad)
			{
				firstLoad = false;
				return;
			}

			Width = width;
			Height = height;
			Location = new Point(x, y);
		}

		/// <summary>
		/// Each credential is taken from userInput when userInput is given and that field is
		/// non-null, otherwise from the failover settings in InstallerConfigs. For example, input
		/// with only BaseUrl set connects to that URL with the configured user name, password,
		/// client id and secret.
		/// </summary>
		protected ClusterizationOperationResult InitializeMsConnection(X509Certificate2 rootCertificate, MsConnectionUserInput userInput = null)
		{
			var configs = InstallerConfigs;
			var aic = new ActiveInstanceCredentialsDto
			{
				BaseUrl = userInput?.BaseUrl ?? configs.FailoverConfigSourceBaseUrl,
				UserName = userInput?.UserName ?? configs.FailoverConfigSourceUserName,
				UserPassword = userInput?.UserPass ?? configs.FailoverConfigSourceUserPassword,
				ClientId = userInput?.ClientId ?? configs.FailoverConfigSourceClientId,
				ClientSecret = userInput?.ClientSecret ?? configs.FailoverConfigSourceClientSecret,
				RootCertificate = rootCertificate
			};
			Log.Information("Initialize connection to MS: username = {UserName}, client id = {ClientId}, base url = {BaseUrl}", aic.UserName ?? "", aic.ClientId ?? "", aic.BaseUrl);
			// RunSync starts the call on the default thread-pool scheduler and blocks the calling
			// thread until it completes, so the async work does not run on, or resume on, the
			// blocked UI thread.
			return ThreadSafeGUI.RunSync(() => ClusterizationService.Value.InitializeAsync(aic));
		}

		/// <summary>
		/// Returns false at the first box whose Text is null, empty or whitespace. Passing no boxes
		/// returns true.
		/// </summary>
		protected bool NotBlank(params TextBox[] boxes)
		{
			foreach (TextBox box in boxes)
			{
				if (string.IsNullOrWhiteSpace(box.Text))
					return false;
			}
			return true;
		}

		protected bool NotBlank(params string[] values)
		{
			// All on an empty array is true, so calling with no values passes.
			return values.All(x => !string.IsNullOrWhiteSpace(x));
		}
		protected bool MaybeExit(Form owner)
		{
			// Button2 (No) is the default, so pressing Enter does not exit.
			if (MessageBox.Show(owner, Resources.BaseInstallForm_Cancel_Warning, Resources.DRATAVOConnect_Title, MessageBoxButtons.YesNo,
				MessageBoxIcon.Information, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
			{
				Log.Debug("user requested exit");
				return true;
			}
			return false;
		}

		protected void ViewLog()
		{
			// A relative file name opened through the shell, so it resolves against the current
			// working directory and opens in the program associated with .log files.
			Process.Start(new ProcessStartInfo(@"InstallerUI.log") { UseShellExecute = true });
		}

		/// <summary>
		/// All styled buttons get height 34. NEXT, CANCEL and BACK are fixed at 90 wide, while
		/// OTHER keeps its width. Each call adds another EnabledChanged handler.
		/// </summary>
		internal void StyleButton(Button button, ButtonTypeEnum type)
		{
			button.BackColor = colorButtonBackgroundEnabled;
			button.ForeColor = Color.White;
			button.Font = fontButtons;
			switch (type)
			{
				case ButtonTypeEnum.NEXT:
					button.Size = new Size(90, buttonHeight);
					break;
				case ButtonTypeEnum.CANCEL:
					button.Size = new Size(90, buttonHeight);
					button.BackColor = Color.White;
					button.ForeColor = colorCancelBackButtonForeGround;
					break;
				case ButtonTypeEnum.BACK:
					button.Size = new Size(90, buttonHeight);
					button.BackColor = Color.White;
					button.ForeColor = colorCancelBackButtonForeGround;
					break;
				case ButtonTypeEnum.OTHER:
					button.Size = new Size(button.Size.Width, buttonHeight);
					break;
			}
			// Only NEXT and OTHER switch background when Enabled changes; CANCEL and BACK stay
			// white in both states.
			button.EnabledChanged += (s, e) =>
			{
				Button b = (Button)s;
				if (b.Enabled)
				{
					switch (type) // hard code for now to cover the two colour states
					{
						case ButtonTypeEnum.NEXT:
						case ButtonTypeEnum.OTHER:
							b.BackColor = colorButtonBackgroundEnabled;
							break;
					}
				}
				else
				{
					switch (type) // hard code for now to cover the two colour states
					{
						case ButtonTypeEnum.NEXT:
						case ButtonTypeEnum.OTHER:
							b.BackColor = colorButtonBackgroundDisabled;
							break;
					}
				}
			};
		}

		protected void MouseDownDrag(object sender, MouseEventArgs e)
		{
			// lastLocation is in client coordinates and is used as the grab offset while moving.
			if (e.Location.Y <= draggableHeaderHeight)
			{
				isMouseDown = true;
				lastLocation = e.Location;
			}
		}

		protected void MouseMoveDrag(object sender, MouseEventArgs e)
		{
			if (isMouseDown)
			{
				// Keeps the grab point under the cursor. For example, a form at (100,100) grabbed
				// at (20,10) with the mouse moved to (25,12) moves to (105,102).
				Location = new Point(Location.X - lastLocation.X + e.X, Location.Y - lastLocation.Y + e.Y);
				// Repaints right away so the form does not lag behind the cursor during the drag.
				Update();
			}
		}

		protected void MouseUpDrag(object sender, MouseEventArgs e)
		{
			isMouseDown = false;
		}

		/// <summary>
		/// Runs only when the file store is selected for install. The flag is set true only if
		/// every name in FsSettingNames is returned, and then each returned pair overwrites the
		/// matching ConfigInDbOverrides entry.
		/// </summary>
		protected void FetchAndApplyFileStoreSettingsFromDbIfRequired(string connString)
		{
			ServiceConfig fsConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
			if (fsConfig.Install)
			{
				Dictionary<string, string> fsSettingValues = FetchFileStoreSettingsFromDb(connString);
				// For example, if three of the four keys come back, the flag is false and nothing
				// is applied.
				FsHostNamesFoundInMsDb = FsSettingNames.All(fsSettingValues.ContainsKey);
				if (FsHostNamesFoundInMsDb)
				{
					foreach (var kvp in fsSettingValues)
					{
						fsConfig.ConfigInDbOverrides[kvp.Key] = kvp.Value;
					}
				}
			}
			else
			{
				FsHostNamesFoundInMsDb = false;
			}
		}

		/// <summary>
		/// A null connection string or any exception from the query yields an empty dictionary,
		/// which makes the caller's flag false.
		/// </summary>
		private Dictionary<string, string> FetchFileStoreSettingsFromDb(string connString)
		{
			if (connString != null)
			{
				try
				{
					return SQLHelperSync.GetApplicationConfigsFromDb(connString, FsSettingNames);
				}
				catch (Exception e)
				{
					Log.Error(e, "Failed to fetch File Store settings from Management Service database");
				}
			}
			return new();
		}

		protected void FetchAndApplyFileStoreInstanceFqdn(string connString)
		{
			// The management service being selected for install means an existing installation is
			// not expected.
			bool isFreshInstall = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
			if (isFreshInstall)
			{
				return; // FS instance does not exist yet, no need to look up FQDN
			}

			ServiceConfig fsConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];
			if (!fsConfig.Install)
			{
				return; // FS is not being re-installed, no need to look up FQDN
			}

			// componentId is read from the existing file-store app config. It keys the lookup in
			// the ServiceInstances table.
			string componentId = AppConfigHelper.ExtractSettingFromConfigFile(AppConfigHelper.GetAppConfigPath(fsConfig), "componentId");
			if (string.IsNullOrEmpty(componentId))
			{
				Log.Information("Could not fetch FS Instance FQDN. ComponentId is null or empty");
				return;
			}

			string fqdn = SQLHelperSync.GetFileStoreInstanceFqdn(connString, componentId);
			if (string.IsNullOrEmpty(fqdn))
			{
				Log.Information("Could not fetch FS Instance FQDN. Value extracted from ServiceInstances table is null or empty");
				return;
			}

			// Only a non-empty result replaces InstanceHostName; every early return leaves it
			// unchanged.
			InstallerConfigs.InstanceHostName = fqdn;
		}

		/// <summary>
		/// Only RecoverableIssue shows UI. The dialog is run through Invoke on the form's thread,
		/// so worker threads can call this. TryAgain maps to Retry, while Abort or closing the
		/// dialog maps to NotInitialized. Every other type returns NotInitialized without showing
		/// anything.
		/// </summary>
		protected UserInteractionResult GetUserInteraction(UserInteractionType interactionType, string message) =>
		interactionType == UserInteractionType.RecoverableIssue
			? Invoke(() =>
			{
				const string additionalExplanationPart = "\r\n\r\nDo you want to abort and rollback if possible or try again?";

				return TaskDialog.ShowDialog(this, new TaskDialogPage
				                                   {
					                                   Buttons = { TaskDialogButton.TryAgain, TaskDialogButton.Abort },

					                                   DefaultButton = TaskDialogButton.TryAgain,
					                                   Heading = "Installer encountered the following issue:",
					                                   Text = message + additionalExplanationPart,
					                                   Caption = "Warning",
					                                   Icon = TaskDialogIcon.Warning,
					                                   SizeToContent = true
				}) == TaskDialogButton.TryAgain
				       ? UserInteractionResult.Retry
				       : UserInteractionResult.NotInitialized;
			})
			// For non-interactive interactions, return value is not used, but invoking provided callback is required
			// for workflow design
			// Current assumption is that non-interactive handlers are used only for success handling
			: UserInteractionResult.NotInitialized;

		/// <summary>Creates Installer instance</summary>
		/// <remarks>Should not be called too early to ensure all initialization from UI is completed first</remarks>
		/// <returns>Built Installer instance</returns>
		protected Common.Installer CreateInstaller()
		{
			// Static state such as InstallerConfigs, InstallerEncryptor and ClonePackage is read
			// at this moment and passed to the installer.
			var interactorClient = UserInteractorFab.Build(GetUserInteraction);
			return new(InstallerConfigs, InstallerEncryptor, Services, interactorClient, ClonePackage);
		}

		/// <summary>
		/// Built once, when the type is initialized, from ConfigureInstallerUiDependencies.
		/// </summary>
		internal static ServiceProvider Services { get; } = new ServiceCollection().ConfigureInstallerUiDependencies().BuildServiceProvider();

		private void FormIsClosing(object sender, FormClosingEventArgs e)
		{
			// Only a user-initiated close asks for confirmation. Closes raised by Application.Exit
			// have another CloseReason, so they do not prompt again.
			if (e.CloseReason == CloseReason.UserClosing)
			{
				if (MaybeExit(this))
					Application.Exit();
				else
					e.Cancel = true;
			}
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseInstallForm));
			SuspendLayout();
			// 
			// BaseInstallForm
			// 
			BackColor = System.Drawing.SystemColors.Window;
			BackgroundImage = Dratavo.Connect.Installer.Properties.Resources.installer_background;
			resources.ApplyResources(this, "$this");
			FormBorderStyle = FormBorderStyle.None;
			MaximizeBox = false;
			Name = "BaseInstallForm";
			ResumeLayout(false);
		}
	}
#pragma warning restore CA1416
}
