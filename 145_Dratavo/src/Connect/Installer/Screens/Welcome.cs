/*
 * The installer's welcome screen, built once and reused through Instance, shows the build version,
 * checks what is already installed and whether the required .NET is present, then enables,
 * disables or relabels the setup options to match. The radio buttons are split between OptionPanel
 * and the form itself, so one shared CheckedChanged handler keeps them mutually exclusive. On
 * Next, the checked option is mapped to InstallerConfigs.SetupMethod and Navigation.Next moves on.
 * A Ctrl double-click reveals the hidden repair and backup/restore options. The constructor's
 * order matters: DetectLatestDotnetInstalled runs after DetectCurrentlyInstalledComponents, so it
 * can disable options the detection step had enabled.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;
using System.Globalization;

namespace Dratavo.Connect.Installer.Screens
{
    public partial class Welcome : BaseInstallForm
    {
        static readonly ILogger Log = Serilog.Log.ForContext(typeof(Welcome));

        const string BUILDINFOFILENAME = "BuildInfo.txt";
        /// <summary>
        /// Backing field for Instance, filled on first access.
        /// </summary>
        static Welcome? instance = null;
        /// <summary>
        /// Set only when the installed version calls for a version update; ValidateAndSaveChoices
        /// reads it to choose between UpdateVersion and UpdateConfig for rbUpdate.
        /// </summary>
        bool isVersionUpdateScenario = false;

        /// <summary>
        /// Separate from the designer's toolTip1, with a 5 s initial delay and a 25 s display time;
        /// it carries the raw build info shown over lblVer.
        /// </summary>
        ToolTip toolTip;

        /// <summary>
        /// Private, so the screen can only be obtained through Instance.
        /// </summary>
        Welcome()
        {
            InitializeComponent();

            // Style the buttons
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            
            MouseDoubleClick += OnMouseDoubleClick;
            // OptionPanel covers part of the form and takes its own mouse events, so it needs the
            // same handler for the Ctrl double-click to work over it.
            OptionPanel.MouseDoubleClick += OnMouseDoubleClick;

            // Not all options share one container, so checking one clears the rest here.
            foreach (var option in AllOptions())
                option.CheckedChanged += OnOptionCheckedChanged;

            // Both labels are cleared so that only text set by the detection steps below is shown.
            lblStatusDetail.Text = string.Empty;
            lblVer.Text = string.Empty;

            // Hidden DTD repair options
            repairDtdBtn.Visible = false;
            // The designer checks only rbInstall, but the hidden options are unchecked explicitly
            // so none of them can be the saved choice until revealed.
            repairDtdBtn.Checked = false;

            // Hidden backup/restore options
            rbBackupMain.Visible = false;
            rbBackupMain.Checked = false;
            rbBackupOther.Visible = false;
            rbBackupOther.Checked = false;
            rbRestore.Visible = false;
            rbRestore.Checked = false;

            // Must be created before ExtractAndDisplayBuildVersion, which calls
            // toolTip.SetToolTip, or that call would hit a null field.
            toolTip = new ToolTip()
            {
                AutoPopDelay = 25000,
                ShowAlways = true,
                InitialDelay = 5000,
                ReshowDelay = 200,
                UseAnimation = true,
            };

            // The failover config option only appears when manual failover install is configured,
            // and in that case the failover install label gets a " [Manual]" suffix.
            rbFailoverUpdateConfig.Visible = InstallerConfigs.ManualMsFailoverInstall;
            rbFailoverInstall.Text += InstallerConfigs.ManualMsFailoverInstall ? " [Manual]" : string.Empty;

            ExtractAndDisplayBuildVersion();
            DetectCurrentlyInstalledComponents();
            DetectLatestDotnetInstalled();
        }

        /// <summary>
        /// Lazily created and then reused, so enabled states and labels set by the constructor stay
        /// as they were when the user navigates back to this screen.
        /// </summary>
        internal static Welcome Instance => instance ??= new Welcome();

        /// <summary>
        /// Lists every option from both containers, including the hidden ones; a new array is built
        /// on each call.
        /// </summary>
        RadioButton[] AllOptions() => new[]
        {
            rbInstall, rbUninstall, rbUpdate, rbFailoverInstall, rbFailoverUpdateConfig,
            rbChangeDbConnStr, repairDtdBtn, rbBackupMain, rbBackupOther, rbRestore,
        };

        void OnOptionCheckedChanged(object? sender, EventArgs e)
        {
            // Unchecking also raises CheckedChanged, so those events return here and the loop
            // below does not cascade. Example: checking rbBackupMain while rbChangeDbConnStr is
            // checked sets rbChangeDbConnStr to false, and its own event stops at this line.
            if (sender is not RadioButton { Checked: true } checkedOption)
                return;
            foreach (var option in AllOptions())
                if (option != checkedOption)
                    option.Checked = false;
        }

        /// <summary>
        /// Extract Build Version and display label at the bottom right of the screen
        /// </summary>
        void ExtractAndDisplayBuildVersion()
        {
            var buildInfo = InstallerConfigs.EmbeddedResources.BuildInfo;
            // Formats the product version into the localized version text using the current
            // culture.
            lblVer.Text = string.Format(CultureInfo.CurrentCulture, Resources.Welcome_Version, buildInfo.GetProductVersionForDisplay());

            Log.Debug("Build Info: {BuildInfoRawString}", buildInfo.RawString);
            toolTip.SetToolTip(lblVer, buildInfo.RawString);
        }

        void DetectCurrentlyInstalledComponents()
        {
            lblStatusDetail.Text = string.Empty;

            // With nothing installed, only install, failover install, main backup and restore stay
            // usable.
            if (!PreviouslyInstalledComponents.Any())
            {
                // Fresh install scenario of everything
                rbInstall.Text = Resources.Welcome_Install_FreshInstallFlow;
                rbUpdate.Enabled = false;
                rbUninstall.Enabled = false;
                rbFailoverInstall.Enabled = true;
                rbFailoverUpdateConfig.Enabled = false;
                rbBackupMain.Enabled = true;
                rbBackupOther.Enabled = false;
                rbRestore.Enabled = true;
            }
            else
            {
                rbFailoverInstall.Enabled = false;
                rbUpdate.Enabled = true;
                rbUninstall.Enabled = true;
                rbBackupMain.Enabled = true;
                rbBackupOther.Enabled = true;
                rbRestore.Enabled = false;

                rbInstall.Text = Resources.Welcome_Install_AppendInstallFlow;

                // A false result blocks every visible option and Next, and the status line shows
                // both the installed and the installer versions.
                if (InstallerHelper.DetermineUpdateTypeFromVersion(
                        InstallerConfigs.EmbeddedResources,
                        InstallerConfigs.ServiceConfigs,
                        out var updateType,
                        out var installerVersion, out var installedVersion, out var forceTargetMaintenanceVersion))
                {
                    lblStatusDetail.Text = string.Format(Resources.Welcome_FoundExistComponent, installedVersion);

                    // A config update only relabels rbUpdate; install stays the default choice.
                    if (updateType == InstallMode.UpdateConfig)
                    {
                        rbUpdate.Text = Resources.Welcome_Update_UpdateConfig;
                    }
                    else if (updateType == InstallMode.UpdateVersion)
                    {
                        rbUpdate.Text = Resources.Welcome_Update_UpdateVersion;
                        isVersionUpdateScenario = true;

                        rbFailoverUpdateConfig.Enabled = false;
                        rbFailoverInstall.Enabled = false;
                        rbInstall.Enabled = false;
                        // Checking rbUpdate raises OnOptionCheckedChanged, which clears the
                        // default rbInstall.
                        rbUpdate.Checked = true;

                        // Warns only when a forced target maintenance version exists and differs
                        // from the installer version reduced by CloneKeepMajorMaintenanceMinor.
                        if (forceTargetMaintenanceVersion is not null && forceTargetMaintenanceVersion != installerVersion.CloneKeepMajorMaintenanceMinor())
                        {
                            lblStatusDetail.Text = string.Format(Resources.Welcome_Update_VersionSkippedWarning, installedVersion, installerVersion, forceTargetMaintenanceVersion.ToStringTrimZeros());
                        }
                    }
                }
                else
                {
                    rbUpdate.Enabled = false;
                    rbFailoverUpdateConfig.Enabled = false;
                    rbFailoverInstall.Enabled = false;
                    rbInstall.Enabled = false;

                    rbUpdate.Enabled = false;
                    rbChangeDbConnStr.Enabled = false;
                    rbUninstall.Enabled = false;

                    rbBackupMain.Enabled = false;
                    rbBackupOther.Enabled = false;
                    rbRestore.Enabled = false;

                    btnNext.Enabled = false;

                    lblStatusDetail.Text = string.Format(Resources.Welcome_FoundExistVersionOlder, installedVersion, installerVersion);
                }
            }
        }

        void DetectLatestDotnetInstalled()
        {
            // Overrides earlier results: the update, install, failover, connection-string and
            // uninstall options and Next are disabled, and the status text is replaced. The backup
            // options keep their state.
            if (!DotNetHelper.IsLatestDotNetInstalled(out var latestVersion))
            {
                rbUpdate.Enabled = false;
                rbFailoverUpdateConfig.Enabled = false;
                rbFailoverInstall.Enabled = false;
                rbInstall.Enabled = false;

                rbUpdate.Enabled = false;
                rbChangeDbConnStr.Enabled = false;
                rbUninstall.Enabled = false;

                btnNext.Enabled = false;

                lblStatusDetail.Text = string.Format(Resources.LatestDotnet_NotInstalled, latestVersion);
            }
        }

        bool ValidateAndSaveChoices()
        {
            // The backup, repair and change-connection options sit outside one shared container,
            // so OnOptionCheckedChanged clears the others when one is checked. If none
            // is checked, SetupMethod keeps its previous value.
            if (rbInstall.Checked)
                InstallerConfigs.SetupMethod = InstallMode.Install;
            else if (rbUninstall.Checked)
                InstallerConfigs.SetupMethod = InstallMode.Uninstall;
            else if (rbUpdate.Checked)
                InstallerConfigs.SetupMethod = isVersionUpdateScenario ? InstallMode.UpdateVersion : InstallMode.UpdateConfig;
            else if (rbFailoverInstall.Checked)
                InstallerConfigs.SetupMethod = InstallMode.FailoverInstall;
            else if (rbFailoverUpdateConfig.Checked)
                InstallerConfigs.SetupMethod = InstallMode.FailoverSynchronize;
            else if (rbChangeDbConnStr.Checked)
                InstallerConfigs.SetupMethod = InstallMode.ChangeDbConnStr;
            else if (repairDtdBtn.Checked)
                InstallerConfigs.SetupMethod = InstallMode.RepairDtd;
            else if (rbBackupMain.Checked)
                InstallerConfigs.SetupMethod = InstallMode.CreateBackup;
            else if (rbBackupOther.Checked)
                InstallerConfigs.SetupMethod = InstallMode.UpdateBackup;
            else if (rbRestore.Checked)
                InstallerConfigs.SetupMethod = InstallMode.RestoreBackup;

            Log.Debug("Chosen Setup Method: {InstallerConfigsSetupMethod}", InstallerConfigs.SetupMethod);
            // Always true, so BtnNext_Click always navigates once the choice is saved.
            return true;
        }

        void BtnViewLog_Click(object sender, EventArgs e) => ViewLog();

        void BtnNext_Click(object sender, EventArgs e)
        {
            // SetupMethod is saved before navigating so the next screen sees the chosen mode.
            if (ValidateAndSaveChoices())
                Navigation.Next(this);
        }

        void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when the base class's MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these handlers pass the mouse events to the base class's drag
        /// helpers to let the user move the window.
        /// </summary>
        void OnMouseDown(object? sender, MouseEventArgs e) => MouseDownDrag(sender, e);
        void OnMouseMove(object? sender, MouseEventArgs e) => MouseMoveDrag(sender, e);
        void OnMouseUp(object? sender, MouseEventArgs e) => MouseUpDrag(sender, e);

        void OnMouseDoubleClick(object? sender, EventArgs e)
        {
            // A double-click without Ctrl does nothing; with Ctrl the hidden options are only
            // shown, not checked or enabled, so their enabled state still follows the detection
            // steps.
            if (ModifierKeys.HasFlag(Keys.Control)) //check if ctrl key is pressed during double click
            {
                repairDtdBtn.Visible = true;
                rbBackupMain.Visible = true;
                rbBackupOther.Visible = true;
                rbRestore.Visible = true;
            }
        }
    }
}
