/*
 * Shows the installer's first screen, where the user picks a setup mode and the choice is saved to
 * InstallerConfigs.SetupMethod. The single instance is built on first access. Its constructor lays
 * out the controls and shows the build version. It then enables or disables each option, first
 * from the installed version and then from the .NET check, so the .NET result has the last word.
 * OnOptionCheckedChanged keeps the radio buttons in OptionPanel and the two on the form to one
 * checked choice. Next saves that choice and calls Navigation.Next, and Ctrl+double-click reveals
 * four hidden options.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Properties;
using Dratavo.IoT.Installer.Screens.Base;

namespace Dratavo.IoT.Installer.Screens;

public class Welcome : BaseInstallForm
{
    const string BUILDINFOFILENAME = "BuildInfo.txt";
    /// <summary>
    /// Backing field for Instance; it stays null until the first access.
    /// </summary>
    static Welcome instance;

    /// <summary>
    /// Set only when the installed version calls for a version update; ValidateAndSaveChoices reads
    /// it to turn rbUpdate into UpdateVersion rather than UpdateConfiguration.
    /// </summary>
    bool isVersionUpdateScenario;

    private static readonly ILogger Log = Serilog.Log.ForContext<Welcome>();

    /// <summary>
    /// Created in the constructor with a 5 s initial delay and 25 s display time, and used only for
    /// the version label; the backup options use the designer's toolTip1 instead.
    /// </summary>
    ToolTip toolTip;

    private IContainer components;
    private Button btnNext;
    private Button btnCancel;
    private Label label1;
    private Button btnViewLog;
    private RadioButton rbInstall;
    private RadioButton rbUpdate;
    private RadioButton rbUninstall;
    private Label lblStatusDetail;
    private Label lblVer;
    private ToolTip toolTip1;
    private RadioButton rbFailoverInstall;
    private RadioButton rbFailoverUpdateConfig;
    private RadioButton rbChangeDbConnStr;
    private RadioButton repairDtdBtn;
    private FlowLayoutPanel OptionPanel;
    private RadioButton rbBackupMain;
    private RadioButton rbBackupOther;
    private RadioButton rbRestore;

    private Welcome()
    {
        InitializeComponent();
        StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
        StyleButton(btnNext, ButtonTypeEnum.NEXT);

        //Catch doubleClick event on form, etc., to see if need to show "Update DTD" option (only for debugging)
        MouseDoubleClick += OnMouseDoubleClick;
        OptionPanel.MouseDoubleClick += OnMouseDoubleClick;

        // The panel options and the two form-level options act as one choice.
        foreach (RadioButton rb in OptionPanel.Controls.OfType<RadioButton>().Append(rbFailoverUpdateConfig).Append(rbChangeDbConnStr))
        {
            rb.CheckedChanged += OnOptionCheckedChanged;
        }

        _ = lblStatusDetail.Text = string.Empty;
        _ = lblVer.Text = string.Empty;

        // Repair DTD, both backup options and restore start hidden and unchecked. Only
        // OnMouseDoubleClick shows them, and the enabled states set below still apply once they
        // are visible.
        _ = repairDtdBtn.Visible = false;
        repairDtdBtn.Checked = false;
        _ = rbBackupMain.Visible = false;
        rbBackupMain.Checked = false;
        _ = rbBackupOther.Visible = false;
        rbBackupOther.Checked = false;
        _ = rbRestore.Visible = false;
        rbRestore.Checked = false;

        // Must exist before ExtractAndDisplayBuildVersion runs, because that method attaches the
        // raw build string to it.
        toolTip = new ToolTip
        {
            AutoPopDelay = 25000,
            ShowAlways = true,
            InitialDelay = 5000,
            ReshowDelay = 200,
            UseAnimation = true
        };

        // The failover config update option is shown only for manual failover installs, and in
        // that case the failover install label gets a suffix.
        _ = rbFailoverUpdateConfig.Visible = InstallerConfigs.ManualMsFailoverInstall;
        _ = rbFailoverInstall.Text += InstallerConfigs.ManualMsFailoverInstall ? " [Manual]" : string.Empty;

        // DetectLatestDotnetInstalled runs last, so an old .NET replaces any version message in
        // the status label and its disables apply on top of the earlier ones.
        ExtractAndDisplayBuildVersion();
        DetectCurrentlyInstalledComponents();
        DetectLatestDotnetInstalled();
    }

    /// <summary>
    /// Lazily builds the one form, so the constructor's detection runs once; later accesses return
    /// the same form with the states set at that time.
    /// </summary>
    internal static Welcome Instance => instance ??= new Welcome();


    private void ExtractAndDisplayBuildVersion()
    {
        BuildInfo buildInfo = InstallerConfigs.EmbeddedResources.BuildInfo;

        // The label shows the formatted display version, while the tooltip and the debug log carry
        // the full raw build string.
        lblVer.Text = string.Format(CultureInfo.CurrentCulture, Resources.Welcome_Version, buildInfo.GetProductVersionForDisplay());
        Log.Debug("Build Info: {BuildInfoRawString}", buildInfo.RawString);

        toolTip.SetToolTip(lblVer, buildInfo.RawString);
    }

    private void DetectCurrentlyInstalledComponents()
    {
        lblStatusDetail.Text = string.Empty;

        // With no previous components, update, uninstall, failover config update and the other
        // backup are disabled. Otherwise the outcome depends on how the installed version compares
        // with this installer.
        if (!PreviouslyInstalledComponents.Any())
        {
            //No previous installation found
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

            //Previous installation found
            rbInstall.Text = Resources.Welcome_Install_AppendInstallFlow;

            // On true, installModeEnum picks the update wording; on false, every option and Next
            // are disabled below.
            if (InstallerHelper.DetermineUpdateTypeFromVersion(InstallerConfigs.EmbeddedResources, InstallerConfigs.ServiceConfigs, out InstallMode? installModeEnum, out ProductVersion installedProductVersion, out ProductVersion installedProductNameAndVersion, out ProductVersion installedMinorVersion))
            {
                lblStatusDetail.Text = string.Format(Resources.Welcome_FoundExistComponent, installedProductNameAndVersion);

                if (installModeEnum == InstallMode.UpdateConfiguration)
                {
                    rbUpdate.Text = Resources.Welcome_Update_UpdateConfig;
                }
                else if (installModeEnum == InstallMode.UpdateVersion)
                {
                    rbUpdate.Text = Resources.Welcome_Update_UpdateVersion;
                    isVersionUpdateScenario = true;
                    rbFailoverUpdateConfig.Enabled = false;
                    rbFailoverInstall.Enabled = false;
                    rbInstall.Enabled = false;
                    // Checking rbUpdate unchecks rbInstall, the designer default, because both
                    // share OptionPanel.
                    rbUpdate.Checked = true;

                    // A null installedMinorVersion skips the warning.
                    if (installedMinorVersion is not null && installedMinorVersion != installedProductVersion.CloneKeepMajorMaintenanceMinor())
                    {   //Minor version (without buildNumber) should be the same, otherwise, warn that we are skipping some released minor version in between our current installed version and this installer version.
                        lblStatusDetail.Text = string.Format(Resources.Welcome_Update_VersionSkippedWarning, installedProductNameAndVersion, installedProductVersion, installedMinorVersion.ToStringTrimZeros());
                    }
                }
            }
            else //Not matching the existing installation
            {
                //Must not allow to update/install because the version is incompatible (e.g. Downgrade)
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

                // With Next disabled ValidateAndSaveChoices can't run, so only Cancel and View Log
                // remain usable from this state.
                btnNext.Enabled = false;
                lblStatusDetail.Text = string.Format(Resources.Welcome_FoundExistVersionOlder, installedProductNameAndVersion, installedProductVersion);
            }
        }
    }

    private void DetectLatestDotnetInstalled()
    {
        // The out value is the required .NET version, which is formatted into the status message.
        if (!InstallerHelper.isLatestDotNetInstalled(out int dotnetCompatibleVersion))
        {
            //Must not allow to update/install because the .Net version is old
            rbUpdate.Enabled = false;
            rbFailoverUpdateConfig.Enabled = false;
            rbFailoverInstall.Enabled = false;
            rbInstall.Enabled = false;
            rbUpdate.Enabled = false;
            rbChangeDbConnStr.Enabled = false;
            rbUninstall.Enabled = false;
            // The hidden backup, restore and repair options keep their state here, but with Next
            // off none of them can be confirmed.
            btnNext.Enabled = false;
            lblStatusDetail.Text = string.Format(Resources.LatestDotnet_NotInstalled, dotnetCompatibleVersion);
        }
    }
    
    /// <summary>
    /// rbFailoverUpdateConfig and rbChangeDbConnStr sit on the form, outside OptionPanel, so they
    /// form their own radio group. Checking an option in one group clears the other group, so only
    /// one option is checked at a time. If nothing is checked, SetupMethod keeps its previous value.
    /// </summary>
    private bool ValidateAndSaveChoices()
    {
        // The checks run in this order and the first checked button wins.
        if (rbInstall.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.CleanInstall;
        }
        else if (rbUninstall.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.Uninstall;
        }
        else if (rbUpdate.Checked)
        {
            InstallerConfigs.SetupMethod = isVersionUpdateScenario ? InstallMode.UpdateVersion : InstallMode.UpdateConfiguration;
        }
        else if (rbFailoverInstall.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.FailoverInstall;
        }
        else if (rbFailoverUpdateConfig.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.UpdateConfigurationForFailoverOrRedundancyMerge;
        }
        else if (rbChangeDbConnStr.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.UpdateDbConnStr;
        }
        else if (repairDtdBtn.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.UpdateDtd;
        }
        else if (rbBackupMain.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.BackupMain;
        }
        else if (rbBackupOther.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.BackupOther;
        }
        else if (rbRestore.Checked)
        {
            InstallerConfigs.SetupMethod = InstallMode.RestoreBackup;
        }

        Log.Debug("Chosen Setup Method: {InstallerConfigsSetupMethod}", InstallerConfigs.SetupMethod);

        // The method returns true on every path, so BtnNext_Click always navigates.
        return true;
    }

    private void OnOptionCheckedChanged(object? sender, EventArgs e)
    {
        // Uncheck events are ignored, including the ones this method raises below, so clearing
        // buttons does not recurse.
        if (sender is not RadioButton { Checked: true } checkedButton)
        {
            return;
        }

        // Example: checking rbChangeDbConnStr gives inPanel false, so every panel button is
        // unchecked. rbFailoverUpdateConfig, also on the form, is left to WinForms' own grouping.
        bool inPanel = checkedButton.Parent == OptionPanel;
        foreach (RadioButton rb in OptionPanel.Controls.OfType<RadioButton>().Append(rbFailoverUpdateConfig).Append(rbChangeDbConnStr))
        {
            if ((rb.Parent == OptionPanel) != inPanel)
            {
                rb.Checked = false;
            }
        }
    }

    private void BtnViewLog_Click(object sender, EventArgs e) => ViewLog();

    private void BtnNext_Click(object sender, EventArgs e)
    {
        if (ValidateAndSaveChoices())
        {
            // SetupMethod is already set when Navigation.Next moves on.
            Navigation.Next(this);
        }

    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {

        // When MaybeExit returns false the screen stays open.
        if (MaybeExit(this))
        {
            System.Windows.Forms.Application.Exit();
        }
    }

    /// <summary>
    /// The form has no border or title bar; these forward mouse events to the base class's drag
    /// helpers.
    /// </summary>
    private void OnMouseDown(object sender, MouseEventArgs e) => MouseDownDrag(sender, e);

    private void OnMouseMove(object sender, MouseEventArgs e) => MouseMoveDrag(sender, e);

    private void OnMouseUp(object sender, MouseEventArgs e) => MouseUpDrag(sender, e);

    private void OnMouseDoubleClick(object? sender, EventArgs e)
    {
        // Ctrl must be held during the double-click, or nothing happens. Once shown, the options
        // stay visible.
        if (Control.ModifierKeys.HasFlag(Keys.Control))
        {   //Control is pressed, show update DTD radio button
            repairDtdBtn.Visible = true;
            rbBackupMain.Visible = true;
            rbBackupOther.Visible = true;
            rbRestore.Visible = true;
        }
    }

    /// <summary>
    /// Releases the designer container, which owns toolTip1, before the base form is disposed.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout: OptionPanel holds eight radio buttons, while rbChangeDbConnStr and
    /// rbFailoverUpdateConfig sit directly on the form. rbInstall starts checked, and texts come
    /// from the form's resources.
    /// </summary>
    private void InitializeComponent()
    {
        components = new Container();
        ComponentResourceManager resources = new ComponentResourceManager(typeof(Welcome));
        btnNext = new Button();
        btnCancel = new Button();
        label1 = new Label();
        btnViewLog = new Button();
        rbInstall = new RadioButton();
        rbUpdate = new RadioButton();
        rbUninstall = new RadioButton();
        lblStatusDetail = new Label();
        lblVer = new Label();
        toolTip1 = new ToolTip(components);
        rbBackupMain = new RadioButton();
        rbBackupOther = new RadioButton();
        rbRestore = new RadioButton();
        rbFailoverInstall = new RadioButton();
        rbFailoverUpdateConfig = new RadioButton();
        rbChangeDbConnStr = new RadioButton();
        repairDtdBtn = new RadioButton();
        OptionPanel = new FlowLayoutPanel();
        OptionPanel.SuspendLayout();
        SuspendLayout();
        // 
        // btnNext
        // 
        btnNext.BackColor = Color.LightSeaGreen;
        btnNext.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(btnNext, "btnNext");
        btnNext.ForeColor = Color.White;
        btnNext.Name = "btnNext";
        btnNext.UseVisualStyleBackColor = false;
        btnNext.Click += BtnNext_Click;
        // 
        // btnCancel
        // 
        btnCancel.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(btnCancel, "btnCancel");
        btnCancel.ForeColor = SystemColors.ControlDarkDark;
        btnCancel.Name = "btnCancel";
        btnCancel.UseVisualStyleBackColor = false;
        btnCancel.Click += BtnCancel_Click;
        // 
        // label1
        // 
        resources.ApplyResources(label1, "label1");
        label1.Name = "label1";
        // 
        // btnViewLog
        // 
        btnViewLog.BackColor = Color.White;
        btnViewLog.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(btnViewLog, "btnViewLog");
        btnViewLog.ForeColor = Color.SteelBlue;
        btnViewLog.Name = "btnViewLog";
        btnViewLog.UseVisualStyleBackColor = true;
        btnViewLog.Click += BtnViewLog_Click;
        // 
        // rbInstall
        // 
        resources.ApplyResources(rbInstall, "rbInstall");
        rbInstall.Checked = true;
        rbInstall.Name = "rbInstall";
        rbInstall.TabStop = true;
        rbInstall.UseVisualStyleBackColor = true;
        // 
        // rbUpdate
        // 
        resources.ApplyResources(rbUpdate, "rbUpdate");
        rbUpdate.Name = "rbUpdate";
        rbUpdate.TabStop = true;
        rbUpdate.UseVisualStyleBackColor = true;
        // 
        // rbUninstall
        // 
        resources.ApplyResources(rbUninstall, "rbUninstall");
        rbUninstall.Name = "rbUninstall";
        rbUninstall.TabStop = true;
        rbUninstall.UseVisualStyleBackColor = true;
        // 
        // lblStatusDetail
        // 
        resources.ApplyResources(lblStatusDetail, "lblStatusDetail");
        lblStatusDetail.Name = "lblStatusDetail";
        // 
        // lblVer
        // 
        resources.ApplyResources(lblVer, "lblVer");
        lblVer.ForeColor = SystemColors.ControlDark;
        lblVer.Image = (Image)Resources.installer_background;
        lblVer.Name = "lblVer";
        // 
        // toolTip1
        // 
        toolTip1.AutoPopDelay = 60000;
        toolTip1.InitialDelay = 500;
        toolTip1.ReshowDelay = 100;
        // 
        // rbBackupMain
        // 
        resources.ApplyResources(rbBackupMain, "rbBackupMain");
        rbBackupMain.Name = "rbBackupMain";
        rbBackupMain.TabStop = true;
        toolTip1.SetToolTip(rbBackupMain, resources.GetString("rbBackupMain.ToolTip"));
        rbBackupMain.UseVisualStyleBackColor = true;
        // 
        // rbBackupOther
        // 
        resources.ApplyResources(rbBackupOther, "rbBackupOther");
        rbBackupOther.Name = "rbBackupOther";
        rbBackupOther.TabStop = true;
        toolTip1.SetToolTip(rbBackupOther, resources.GetString("rbBackupOther.ToolTip"));
        rbBackupOther.UseVisualStyleBackColor = true;
        // 
        // rbRestore
        // 
        resources.ApplyResources(rbRestore, "rbRestore");
        rbRestore.Name = "rbRestore";
        rbRestore.TabStop = true;
        rbRestore.UseVisualStyleBackColor = true;
        // 
        // rbFailoverInstall
        // 
        resources.ApplyResources(rbFailoverInstall, "rbFailoverInstall");
        rbFailoverInstall.Name = "rbFailoverInstall";
        rbFailoverInstall.TabStop = true;
        rbFailoverInstall.UseVisualStyleBackColor = true;
        // 
        // rbFailoverUpdateConfig
        // 
        resources.ApplyResources(rbFailoverUpdateConfig, "rbFailoverUpdateConfig");
        rbFailoverUpdateConfig.Name = "rbFailoverUpdateConfig";
        rbFailoverUpdateConfig.TabStop = true;
        rbFailoverUpdateConfig.UseVisualStyleBackColor = true;
        // 
        // rbChangeDbConnStr
        // 
        resources.ApplyResources(rbChangeDbConnStr, "rbChangeDbConnStr");
        rbChangeDbConnStr.Name = "rbChangeDbConnStr";
        rbChangeDbConnStr.TabStop = true;
        rbChangeDbConnStr.UseVisualStyleBackColor = true;
        // 
        // repairDtdBtn
        // 
        resources.ApplyResources(repairDtdBtn, "repairDtdBtn");
        repairDtdBtn.Name = "repairDtdBtn";
        repairDtdBtn.TabStop = true;
        repairDtdBtn.UseVisualStyleBackColor = true;
        // 
        // OptionPanel
        // 
        resources.ApplyResources(OptionPanel, "OptionPanel");
        OptionPanel.Controls.Add(rbInstall);
        OptionPanel.Controls.Add(rbUpdate);
        OptionPanel.Controls.Add(rbUninstall);
        OptionPanel.Controls.Add(rbFailoverInstall);
        OptionPanel.Controls.Add(repairDtdBtn);
        OptionPanel.Controls.Add(rbBackupMain);
        OptionPanel.Controls.Add(rbBackupOther);
        OptionPanel.Controls.Add(rbRestore);
        OptionPanel.Name = "OptionPanel";
        // 
        // Welcome
        // 
        AutoScaleMode = AutoScaleMode.None;
        BackColor = SystemColors.ButtonHighlight;
        BackgroundImage = (Image)Resources.installer_background;
        resources.ApplyResources(this, "$this");
        Controls.Add(OptionPanel);
        Controls.Add(rbChangeDbConnStr);
        Controls.Add(rbFailoverUpdateConfig);
        Controls.Add(lblVer);
        Controls.Add(lblStatusDetail);
        Controls.Add(btnViewLog);
        Controls.Add(label1);
        Controls.Add(btnCancel);
        Controls.Add(btnNext);
        FormBorderStyle = FormBorderStyle.None;
        MaximizeBox = false;
        Name = "Welcome";
        MouseDown += OnMouseDown;
        MouseMove += OnMouseMove;
        MouseUp += OnMouseUp;
        OptionPanel.ResumeLayout(false);
        OptionPanel.PerformLayout();
        ResumeLayout(false);
        PerformLayout();
    }
}
