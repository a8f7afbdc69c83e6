/*
 * Serves as the base for the installer's wizard screens and keeps wizard-wide state in static
 * members. Every screen reads and writes the same configuration, encryptor, clusterization service
 * and install flags. Screens pass their window size and position along: the outgoing form calls
 * SaveUIState and the incoming form calls LoadUIState. The window has no border, so the three drag
 * handlers move it, and a user close goes through a confirmation prompt. Other helpers connect to
 * the Management Service and copy File Store settings and the instance host name from its database
 * into InstallerConfigs for later steps.
 */
#region

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Serilog;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Configuration;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Properties;

#endregion




namespace Dratavo.IoT.Installer
{
    public class BaseInstallForm : Form
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BaseInstallForm));
        /// <summary>
        /// True until the first LoadUIState call. The constructor reads it, so only the first
        /// screen keeps its designed start position and each later screen is placed manually from
        /// the saved bounds.
        /// </summary>
        private static bool firstLoad = true;

        /// <summary>
        /// Last saved window bounds, shared by all screens. SaveUIState writes them and LoadUIState
        /// applies them to every screen after the first.
        /// </summary>
        private static int width;
        private static int height;
        private static int x;
        private static int y;

        /// <summary>
        /// Open-file dialog filter for certificates whose private key sits in a password-protected
        /// .pfx file.
        /// </summary>
        public const string CertPrivateKeyPasswordProtectedExtensionFilter = "Certificates|*.pfx";

        /// <summary>
        /// Filter for certificates used without a private key. It also accepts .pfx and offers an
        /// all-files fallback.
        /// </summary>
        public const string CertNoPrivateKeyExtensionFilter = "Certificates|*.cer;*.cert;*.crt;*.der;*.pem;*.pfx|All Files|*.*";

        /// <summary>
        /// Set while a mouse press that began in the header is held. lastLocation is the press
        /// point in client coordinates.
        /// </summary>
        private bool isMouseDown;
        private Point lastLocation;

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
        /// Only presses within this many pixels of the top of the client area start a drag.
        /// </summary>
        private int draggableHeaderHeight = 60;
        /// <summary>
        /// Keys read from the Management Service database for the File Store. All four must come
        /// back before any fetched value is applied.
        /// </summary>
        protected readonly string[] FsSettingNames = new string[]
        {
            "HostName", "PortHttps", "PortHttp","RootFolderName"
        };
        /// <summary>
        /// Static, so every screen shares one service instance and the connection that
        /// InitializeMsConnection sets up.
        /// </summary>
        internal static ClusterizationService ClusterizationService { get; set; } = new();
        internal static bool IsTypicalInstall { get; set; } = true;
        internal static bool RootCertificateIsDefined { get; set; } = false;
        internal static bool FailoverHttpCertIsNotProvided { get; set; } = false;
        internal static bool FailoverManualHttpCertRequested { get; set; } = false;
        internal static bool FsHostNamesFoundInMsDb { get; set; } = false;
        internal static bool DatabaseAlreadyDefined { get; set; } = false;
        internal static bool CanDoFsCleanup { get; set; } = false;
        /// <summary>
        /// Needs InstallerConfigs to be assigned first; Program does this before the first screen
        /// runs.
        /// </summary>
        protected string InstallerVersion => InstallerConfigs.EmbeddedResources.BuildInfo.GetProductVersionForLicensing();
        internal static InstallerConfigs InstallerConfigs { get; set; }
        internal static string DefaultSpaceRequired { get; set; }
        internal static InstallerEncryptor InstallerEncryptor { get; set; }
        internal static string BossMsHostName { get; set; }
        private static List<string> previouslyInstalledComponents = null;
        /// <summary>
        /// Program disposes this when the message loop ends, if it has been set.
        /// </summary>
        internal static ClonePackage ClonePackage { get; set; } = null;

        internal static string WHRHostAddress;

        /// <summary>
        /// firstLoad is still true while the first screen is built. Only screens built later switch
        /// to manual positioning, which lets LoadUIState place them.
        /// </summary>
        protected BaseInstallForm()
        {
            if (!firstLoad)
            {
                StartPosition = FormStartPosition.Manual;
            }

            // Every screen sends a user's close through the exit confirmation.
            FormClosing += FormIsClosing;
            DoubleBuffered = true;
        }

        /// <summary>
        /// Must run on the outgoing screen before the next screen's LoadUIState, because the bounds
        /// live only in these static fields.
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
            Log.Debug("Load Panel: " + this);
            // The first screen keeps its own size and start position; only later screens take the
            // saved bounds.
            if (firstLoad)
            {
                firstLoad = false;
            }
            else
            {
                Width = width;
                Height = height;
                Location = new Point(x, y);
            }
        }

        /// <summary>
        /// Each connection value falls back to its failover setting separately. For example, a
        /// userInput with only BaseUrl set still uses the configured user name, password, client id
        /// and secret.
        /// </summary>
        protected ClusterizationOperationResult InitializeMsConnection(MsConnectionUserInput userInput = null)
        {
            var baseUrl = userInput?.BaseUrl ?? InstallerConfigs.FailoverConfigSourceBaseUrl;
            var userName = userInput?.UserName ?? InstallerConfigs.FailoverConfigSourceUserName;
            var userPass = userInput?.UserPass ?? InstallerConfigs.FailoverConfigSourceUserPassword;
            var clientId = userInput?.ClientId ?? InstallerConfigs.FailoverConfigSourceClientId;
            var clientSecret = userInput?.ClientSecret ?? InstallerConfigs.FailoverConfigSourceClientSecret;
            
            // The password and client secret are left out of the log.
            Log.Information("Initialize connection to MS: username = {UserName}, client id = {ClientId}, base url = {BaseUrl}", userName ?? "", clientId ?? "", baseUrl);
            
            // Blocks the calling thread until InitializeAsync finishes. RunSync starts it on the
            // thread pool, so its continuations do not need this UI thread.
            var result = ThreadSafeGUI.RunSync(() => ClusterizationService.InitializeAsync(baseUrl, userName, userPass, clientId, clientSecret));
            return result;
        }

        /// <summary>
        /// True only when every box has non-whitespace text. With no boxes passed, All returns
        /// true.
        /// </summary>
        protected bool NotBlank(params TextBox[] boxes)
        {
            return boxes.All(s => !string.IsNullOrWhiteSpace(s.Text));
        }

        protected bool NotBlank(params string[] values)
        {
            return values.All(s => !string.IsNullOrWhiteSpace(s));
        }

        protected bool MaybeExit(Form owner)
        {
            // Button2 (No) is the default, so pressing Enter keeps the installer running.
            var result = MessageBox.Show(owner, Resources.BaseInstallForm_Cancel_Warning, Resources.DRATAVOConnect_Title, MessageBoxButtons.YesNo, MessageBoxIcon.Information,
                                         MessageBoxDefaultButton.Button2);
            if (result == DialogResult.Yes)
            {
                Log.Debug("user requested exit");
                return true;
            }

            return false;
        }

        protected void ViewLog()
        {
            // Opens the log with the shell's associated program; the relative name resolves
            // against the current working directory.
            Process.Start(new ProcessStartInfo("InstallerUI.log")
            {
                UseShellExecute = true
            });
        }

        /// <summary>
        /// NEXT and OTHER get the teal background; CANCEL and BACK get white with grey text. NEXT,
        /// CANCEL and BACK are set to 90 wide, OTHER keeps its width, and every type gets height
        /// 34.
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

            // Only NEXT and OTHER change background when the enabled state changes, so CANCEL and
            // BACK stay white either way. The type is captured from this call.
            button.EnabledChanged += delegate (object s, EventArgs e)
            {
                var current = (Button)s;

                if (current.Enabled)
                {
                    switch (type)
                    {
                        case ButtonTypeEnum.NEXT when true:
                        case ButtonTypeEnum.OTHER when true:
                            current.BackColor = colorButtonBackgroundEnabled;
                            break;
                    }
                }
                else
                {
                    switch (type)
                    {
                        case ButtonTypeEnum.NEXT when true:
                        case ButtonTypeEnum.OTHER when true:
                            current.BackColor = colorButtonBackgroundDisabled;
                            break;
                    }
                }
            };
        }

        /// <summary>
        /// Example: a press at (10, 40) starts a drag, while one at (10, 80) does not, since 80 is
        /// beyond the 60-pixel header.
        /// </summary>
        protected void MouseDownDrag(object sender, MouseEventArgs e)
        {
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
                // e is in client coordinates, so adding its offset from the press point moves the
                // form by the pointer's travel. Example: form at (100, 100), pressed at (10, 10),
                // pointer now at (15, 12) gives (105, 102).
                Location = new Point((Location.X - lastLocation.X) + e.X, (Location.Y - lastLocation.Y) + e.Y);
                // Forces an immediate repaint while dragging.
                Update();
            }
        }

        protected void MouseUpDrag(object sender, MouseEventArgs e)
        {
            isMouseDown = false;
        }

        /// <summary>
        /// Acts only when the File Store is being installed. The flag ends up false when the File
        /// Store is not installed, when the read fails, or when only some keys come back.
        /// </summary>
        protected void FetchAndApplyFileStoreSettingsFromDbIfRequired(string connString)
        {
            var fsConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.FileStoreService];
            if (fsConfig.Install)
            {
                var fetchedSettings = FetchFileStoreSettingsFromDb(connString);

                //HostNames used as flag indicators, denoting whether one will require to run fs cleanup steps or not.
                FsHostNamesFoundInMsDb = FsSettingNames.All(name => fetchedSettings.ContainsKey(name));
                // A partial result leaves the existing overrides untouched.
                if (FsHostNamesFoundInMsDb)
                {
                    foreach (var kvp in fetchedSettings)
                    {
                        // Every fetched pair is copied, not just the four keys that were checked.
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
        /// Returns an empty dictionary when connString is null or the query throws. The error is
        /// logged and not rethrown, so the caller treats it as "no settings found".
        /// </summary>
        private Dictionary<string, string> FetchFileStoreSettingsFromDb(string connString)
        {
            // a fresh install of MS would not have the DB in the connection string
            if (connString is not null)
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

            return new Dictionary<string, string>();
        }

        // HostName is needed for FS configuration, ServiceInstances table contains FQDN<Guid> combination, hence its needed to fetch exact FQDN during MS installation
        protected void FetchAndApplyFileStoreInstanceFqdn(string connString)
        {
            // Runs only when the Management Service is not being installed but the File Store is.
            // Any other combination leaves InstanceHostName unchanged.
            var msConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementService];
            if (msConfig.Install)
            {
                return;
            }

            var fsConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.FileStoreService];
            if (!fsConfig.Install)
            {
                return;
            }

            // The componentId setting from the File Store's app config file is the key used to
            // look up the instance FQDN in the database.
            var msAppComponentId =
                AppConfigHelper.ExtractSettingFromConfigFile(AppConfigHelper.GetAppConfigPath(fsConfig), "componentId");

            if (string.IsNullOrEmpty(msAppComponentId))
            {
                Log.Information("Could not fetch FS Instance FQDN. ComponentId is null or empty");
                return;
            }

            var fsInstanceFqdn = SQLHelperSync.GetFileStoreInstanceFqdn(connString, msAppComponentId);

            if (string.IsNullOrEmpty(fsInstanceFqdn))
            {
                Log.Information("Could not fetch FS Instance FQDN. Value extracted from ServiceInstances table is null or empty");
                return;
            }

            // Set only when both lookups return a value; empty results are logged and skipped.
            InstallerConfigs.InstanceHostName = fsInstanceFqdn;
        }


        /// <summary>
        /// For Warning interactions, shows a modal Try Again / Abort dialog on the UI thread, so
        /// background work can call it. Every other interaction type, and any dialog result other
        /// than Try Again, yields Abort.
        /// </summary>
        protected UserInteractionResult GetUserInteraction(UserInteractionType interactionType, string message)
        {
            if (interactionType == UserInteractionType.Warning)
            {
                // Invoke blocks the caller until the dialog is closed and passes its answer back.
                return Invoke(() =>
                              {
                                  var taskDialogue = new TaskDialogPage()
                                                     {
                                                         Buttons =
                                                         {
                                                             TaskDialogButton.TryAgain,
                                                             TaskDialogButton.Abort
                                                         },
                                                         DefaultButton = TaskDialogButton.TryAgain,
                                                         Heading = "Installer encountered the following issue:",
                                                         Text = message + "\r\n\r\n" + "Do you want to abort and rollback if possible or try again?",
                                                         Caption = "Warning",
                                                         Icon = TaskDialogIcon.Warning,
                                                         SizeToContent = true
                                                     };
                                  var result = TaskDialog.ShowDialog(this, taskDialogue, TaskDialogStartupLocation.CenterOwner);
                                  return result == TaskDialogButton.TryAgain ? UserInteractionResult.TryAgain : UserInteractionResult.Abort;
                              });
            }

            return UserInteractionResult.Abort;
        }

        private void FormIsClosing(object sender, FormClosingEventArgs e)
        {
            // Closes not started by the user pass through without a prompt. This includes the
            // ApplicationExitCall raised by Application.Exit below, so exiting does not ask twice.
            if (e.CloseReason != CloseReason.UserClosing)
            {
                return;
            }

            if (MaybeExit(this))
            {
                // Ends the whole message loop, not just this screen.
                Application.Exit();
            }
            else
            {
                // Keeps the screen open.
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Designer setup: the window has no border and no maximize box, which is why the mouse
        /// handlers do the moving.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(BaseInstallForm));

            SuspendLayout();
            //
            // BaseInstallForm
            //
            BackColor = SystemColors.Window;
            BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "BaseInstallForm";
            ResumeLayout(false);
        }
    }
}
