/*
 * Runs the installer screen where the user picks which services to install, update, uninstall or
 * back up. One shared form instance is built once. Every read of Instance re-derives the
 * description text and each checkbox's checked, enabled and visible state from
 * InstallerConfigs.SetupMethod and PreviouslyInstalledComponents. A service-to-checkbox map ties
 * each service name to its box, and the per-mode helpers walk that map. The two core boxes are
 * kept in step by a CheckedChanged handler, and pressing Next validates the selection and writes
 * each service's Install flag into InstallerConfigs.ServiceConfigs.
 */
using CommCommon.LogHandler;
using Dratavo.IoT.CertificateManager;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Constants;
using Dratavo.IoT.Installer.Properties;
using Dratavo.IoT.Installer.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    using static Constants.FormConstants;
    using static Navigation;

    public class SelectComponents : BaseInstallForm
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(SelectComponents));

        /// <summary>
        /// Services that a failover install always selects and locks; the admin utility is added to
        /// the checked set separately but left enabled.
        /// </summary>
        private static readonly List<string> FailoverInstallationDefaultComponents = new()
        {
            ServiceNamesEnum.SOTICONNECTMANAGEMENTSERVER.ToString(),
            ServiceNamesEnum.SOTICONNECTLOCATIONSERVICE.ToString()
        };

        /// <summary>
        /// Designer Enabled value of each box in groupAll, captured by the constructor and read
        /// back by RestoreDefaultCheckBoxesState on a fresh install.
        /// </summary>
        private static readonly List<Tuple<CheckBox, bool>> DefaultCheckboxesEnabeledState = [];

        /// <summary>
        /// Lazily created shared form; the static helpers below act on it, so they depend on
        /// Instance having been read first.
        /// </summary>
        private static SelectComponents instance;

        /// <summary>
        /// Core services whose boxes are always checked or unchecked together.
        /// </summary>
        private List<CheckBox> groupCore;

        private List<CheckBox> groupAll;

        /// <summary>
        /// Every other mapped service; cbSqlDb is in no group, so the show/hide helpers and the
        /// empty-selection check ignore it.
        /// </summary>
        private List<CheckBox> groupNonCore;

        private IContainer components;
        private Label lblDescription;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private CheckBox cbMS;
        private CheckBox cbLS;
        private CheckBox cbSimHue;
        private CheckBox cbSimMqtt;
        private CheckBox cbPARest;
        private CheckBox cbPAMqtt;
        private CheckBox cbPAMqttRpc;
        private Label label7;
        private CheckBox cbFSS;
        private CheckBox cbSimMqttSensor;
        private CheckBox cbSimGenThermal;
        private CheckBox cbPASnmp;
        private FlowLayoutPanel componentFlowLayout;
        private CheckBox cbPAOnvif;
        /// <summary>
        /// Shown only in BACKUP mode; it is absent from the service map and has no CheckedChanged
        /// handler, so its state is never written to ServiceConfigs here.
        /// </summary>
        private CheckBox cbSqlDb;
        private Label warningMessage;
        private CheckBox cbAdminUtility;

        private SelectComponents()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            cbSqlDb.Visible = false;
            // Combined set of core checkboxes whose state is shared
            // i.e. selecting one will select the rest
            groupCore =
            [
                cbMS,
                cbLS
            ];
            // groupAll is built from these lists, so a new service box must be added to one of
            // them to be shown, hidden and counted.
            groupNonCore =
            [
                cbFSS,
                cbPAMqtt,
                cbPAMqttRpc,
                cbPARest,
                cbPASnmp,
                cbPAOnvif,
                cbSimHue,
                cbSimMqtt,
                cbSimMqttSensor,
                cbSimGenThermal,
                cbAdminUtility
            ];

            groupAll =
            [
                .. groupCore,
                .. groupNonCore
            ];

            // Runs after the groups exist because it iterates groupAll.
            SaveDefaultCheckBoxesState();
        }

        /// <summary>
        /// Refreshes the form on every access, not only on creation, so coming back to this screen
        /// after the mode or installed list changes shows current state; it also clears
        /// RootCertificateIsDefined each time.
        /// </summary>
        internal static SelectComponents Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new SelectComponents();
                }
                RootCertificateIsDefined = false;
                SetupDescription(instance);
                SetupCheckboxesForInstallationMode();
                return instance;
            }
        }

        /// <summary>
        /// INSTALL with nothing installed and INSTALL_FAILOVER match no branch, so in those cases
        /// the label keeps its current text.
        /// </summary>
        private static void SetupDescription(SelectComponents instance)
        {
            var installationMode = InstallerConfigs.SetupMethod;

            if (installationMode == InstallMode.INSTALL && PreviouslyInstalledComponents.Any())
            {
                instance.lblDescription.Text = Resources.SelectComponents_AppendDescription;
                return;
            }

            if (installationMode == InstallMode.UPDATE_VERSION)
            {
                instance.lblDescription.Text = Resources.SelectComponents_UpdateVersionDescription;
                DetermineWarningMessage();
                return;
            }

            if (installationMode == InstallMode.UPDATE_CONFIG)
            {
                instance.lblDescription.Text = Resources.SelectComponents_UpdateConfigDescription;
                return;
            }

            if (installationMode == InstallMode.UNINSTALL)
            {
                instance.lblDescription.Text = Resources.SelectComponents_UninstallDescription;
                return;
            }

            if (installationMode == InstallMode.BACKUP)
            {
                instance.lblDescription.Text = Resources.SelectComponents_BackupDescription;
                return;
            }

            if (installationMode == InstallMode.APPEND_BACKUP)
            {
                instance.lblDescription.Text = Resources.SelectComponents_AppendBackupDescription;
                return;
            }
        }

        /// <summary>
        /// Resets visibility first because BACKUP and APPEND_BACKUP hide unchecked boxes, and
        /// without the reset boxes hidden on an earlier visit would stay hidden.
        /// </summary>
        private static void SetupCheckboxesForInstallationMode()
        {
            instance.ShowAllCheckboxes();
            instance.cbSqlDb.Visible = false;

            switch (InstallerConfigs.SetupMethod)
            {
                case InstallMode.INSTALL:
                    if (PreviouslyInstalledComponents.Any())
                    {
                        // Adding to an existing install: installed services start checked and
                        // locked, so the user can only add new ones.
                        CheckBoxes(PreviouslyInstalledComponents);
                        DisableCheckBoxes(PreviouslyInstalledComponents, true);
                    }
                    else
                    {
                        // Fresh install: designer enabled states come back, then every simulator
                        // is enabled and unchecked, since with an empty installed list none counts
                        // as installed.
                        RestoreDefaultCheckBoxesState();
                        ConfigSimulatorsForInstall();                        
                    }
                    break;
                case InstallMode.UPDATE_CONFIG:
                    // Only installed services stay toggleable; every other box is locked.
                    CheckBoxes(PreviouslyInstalledComponents);
                    DisableCheckBoxes(PreviouslyInstalledComponents, false, true);
                    break;
                case InstallMode.UPDATE_VERSION:
                    // Every box is locked to the installed set, then installed simulators are
                    // reopened but unchecked.
                    CheckBoxes(PreviouslyInstalledComponents);
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    ConfigSimulatorsForUpdate();
                    break;
                case InstallMode.UNINSTALL:
                    // Only installed services can be unticked; installed simulators end checked
                    // and enabled, the rest unchecked and disabled.
                    DisableCheckBoxes(PreviouslyInstalledComponents, false, true);
                    CheckBoxes(PreviouslyInstalledComponents);
                    ConfigSimulatorsForUnInstall();
                    break;
                case InstallMode.INSTALL_FAILOVER:
                    // Because the management server is in this list, both core boxes end checked;
                    // only the two failover services are disabled, every other box stays enabled.
                    CheckBoxes([
                        ..FailoverInstallationDefaultComponents,
                        ServiceNamesEnum.SOTICONNECTADMINUTILITY.ToString()]);
                    DisableCheckBoxes(FailoverInstallationDefaultComponents, true);
                    break;
                case InstallMode.BACKUP:
                    // Simulators are filtered out so they start unchecked and are then hidden;
                    // both flags disable every mapped box, leaving cbSqlDb, which is not mapped,
                    // as the only box this code leaves enabled.
                    CheckBoxes([.. PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM"))]);
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    instance.HideUncheckedCheckboxes();
                    instance.cbSqlDb.Visible = true;

                    // The admin utility is left out of backups even when it is installed.
                    instance.cbAdminUtility.Visible = false;
                    instance.cbAdminUtility.Checked = false;
                    break;
                case InstallMode.APPEND_BACKUP:
                    // Same as BACKUP except the database box stays hidden.
                    CheckBoxes([.. PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM"))]);
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    instance.HideUncheckedCheckboxes();
                    instance.cbAdminUtility.Visible = false;
                    instance.cbAdminUtility.Checked = false;
                    break;
            }
        }

        /// <summary>
        /// Detaching the handler stops the cascade: without it, setting each core box would raise
        /// CheckedChanged and run the group update again.
        /// </summary>
        private void SetCheckedNoEvent(CheckBox cb, bool state)
        {
            cb.CheckedChanged -= CheckboxClickHandler;
            cb.Checked = state;
            cb.CheckedChanged += CheckboxClickHandler;
        }

        /// <summary>
        /// Builds a fresh map for the given form on each call; service names are matched against
        /// the installed list via ToString.
        /// </summary>
        private static Dictionary<ServiceNamesEnum, CheckBox> GetServiceToCheckboxMap(SelectComponents form)
        {
            return new Dictionary<ServiceNamesEnum, CheckBox>
                {
                    { ServiceNamesEnum.SOTICONNECTMANAGEMENTSERVER, form.cbMS },
                    { ServiceNamesEnum.SOTICONNECTLOCATIONSERVICE, form.cbLS },
                    { ServiceNamesEnum.SOTICONNECTFILESTORAGESERVICE, form.cbFSS },
                    { ServiceNamesEnum.SOTICONNECTSIMHUE, form.cbSimHue },
                    { ServiceNamesEnum.SOTICONNECTSIMMQTT, form.cbSimMqtt },
                    { ServiceNamesEnum.SOTICONNECTSIMMQTTSENSOR, form.cbSimMqttSensor },
                    { ServiceNamesEnum.SOTICONNECTPAMQTT, form.cbPAMqtt },
                    { ServiceNamesEnum.SOTICONNECTPAMQTTRPC, form.cbPAMqttRpc },
                    { ServiceNamesEnum.SOTICONNECTPAREST, form.cbPARest },
                    { ServiceNamesEnum.SOTICONNECTPASNMP, form.cbPASnmp },
                    { ServiceNamesEnum.SOTICONNECTPAONVIF, form.cbPAOnvif },
                    { ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL, form.cbSimGenThermal },
                    { ServiceNamesEnum.SOTICONNECTADMINUTILITY, form.cbAdminUtility }
                };
        }

        /// <summary>
        /// Checks each mapped box whose service is in the list, but core boxes follow the
        /// management server instead: a list holding only the location service leaves both cbMS and
        /// cbLS unchecked, while one holding only the management server checks both.
        /// </summary>
        private static void CheckBoxes(List<string> installedComponents)
        {
            var msPreviouslyInstalled = installedComponents.Contains(ServiceNamesEnum.SOTICONNECTMANAGEMENTSERVER.ToString());

            foreach (var (serviceName, cb) in GetServiceToCheckboxMap(instance))
            {
                var serviceInstalled = installedComponents.Contains(serviceName.ToString());
                instance.SetCheckboxForUpdate(cb, serviceInstalled, msPreviouslyInstalled);
            }
        }

        /// <summary>
        /// Installed simulators become enabled and others disabled; all end unchecked, so no
        /// simulator is updated unless the user ticks it.
        /// </summary>
        private static void ConfigSimulatorsForUpdate()
        {
            foreach (var (serviceName, cb) in GetServiceToCheckboxMap(instance))
            {
                if (serviceName.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    var serviceInstalled = PreviouslyInstalledComponents.Contains(serviceName.ToString());
                    if (serviceInstalled)
                    {
                        cb.Enabled = true;
                    }
                    else
                    {
                        cb.Enabled = false;
                    }

                    cb.Checked = false;
                }
            }
        }

        /// <summary>
        /// Installed simulators are pre-ticked for removal; simulators that are not installed are
        /// locked off.
        /// </summary>
        private static void ConfigSimulatorsForUnInstall()
        {
            foreach (var (serviceName, cb) in GetServiceToCheckboxMap(instance))
            {
                if (serviceName.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    var serviceInstalled = PreviouslyInstalledComponents.Contains(serviceName.ToString());
                    if (serviceInstalled)
                    {
                        cb.Enabled = true;
                        cb.Checked = true;
                    }
                    else
                    {
                        cb.Enabled = false;
                        cb.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        /// Installed simulators are locked and the rest enabled; every simulator ends unchecked.
        /// </summary>
        private static void ConfigSimulatorsForInstall()
        {
            foreach (var (serviceName, cb) in GetServiceToCheckboxMap(instance))
            {
                if (serviceName.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    var serviceInstalled = PreviouslyInstalledComponents.Contains(serviceName.ToString());
                    if (serviceInstalled)
                    {
                        cb.Enabled = false;
                    }
                    else
                    {
                        cb.Enabled = true;
                    }

                    cb.Checked = false;
                }
            }
        }

        /// <summary>
        /// Re-enables each mapped box first so locks from an earlier mode do not linger, then
        /// applies the flags. Both flags disable every mapped box; neither enables them all.
        /// </summary>
        private static void DisableCheckBoxes(List<string> installedComponents, bool disableInstalled = false, bool disableUninstalled = false)
        {
            foreach (var (serviceName, cb) in GetServiceToCheckboxMap(instance))
            {
                var serviceInstalled = installedComponents.Contains(serviceName.ToString());
                cb.Enabled = true;
                if (serviceInstalled && disableInstalled)
                {
                    cb.Enabled = false;
                }

                if (!serviceInstalled && disableUninstalled)
                {
                    cb.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Called only from CheckBoxes; with the handler detached, each core box is set directly
        /// from parentRunning rather than through its partner.
        /// </summary>
        private void SetCheckboxForUpdate(CheckBox cb, bool state, bool parentRunning)
        {
            cb.CheckedChanged -= CheckboxClickHandler;

            if (groupCore.Contains(cb))
            {
                cb.Checked = parentRunning;
            }
            else
            {
                cb.Checked = state;
            }

            cb.CheckedChanged += CheckboxClickHandler;
        }

        /// <summary>
        /// Attached to every mapped box but acts only for core boxes, copying the clicked box's
        /// state to each core box with the handler detached.
        /// </summary>
        private void CheckboxClickHandler(object sender, EventArgs e)
        {
            CheckBox clickedBox = (CheckBox)sender;

            if (groupCore.Contains(clickedBox))
            {
                groupCore.ForEach(cb => SetCheckedNoEvent(cb, clickedBox.Checked));
            }
        }

        private void ShowAllCheckboxes()
        {
            foreach (CheckBox cb in groupAll)
            {
                cb.Visible = true;
            }
        }

        /// <summary>
        /// Changes visibility only; a hidden box keeps its checked state.
        /// </summary>
        private void HideUncheckedCheckboxes()
        {
            foreach (CheckBox cb in groupAll.Where(x => !x.Checked))
            {
                cb.Visible = false;
            }
        }

        /// <summary>
        /// Refuses to continue with no box in groupAll checked, except in BACKUP, where cbSqlDb
        /// alone may be chosen. Then it writes an Install flag for every mapped service, so
        /// unchecked and hidden services are set to false.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            if (groupAll.FindAll(x => x.Checked).Count == 0 && InstallerConfigs.SetupMethod != InstallMode.BACKUP)
            {
                MessageBox.Show(Resources.SelectComponents_SelectOne);
                return false;
            }
            try
            {
                foreach (var (serviceName, checkBox) in GetServiceToCheckboxMap(this))
                {
                    var ifInstall = checkBox.Checked;

                    // In the install mode, we should never override the existing component's configuration unless the user selects it again
                    if (InstallerConfigs.SetupMethod == InstallMode.INSTALL && PreviouslyInstalledComponents.Any())
                    {
                        // For example, with the location service already installed, its box
                        // checked and locked, its Install becomes false, so only newly ticked
                        // services are installed.
                        ifInstall = ifInstall && !PreviouslyInstalledComponents.Contains(serviceName.ToString());
                    }
                    // Any exception from this loop is logged and rethrown, so BtnNext_Click never
                    // reaches Next.
                    InstallerConfigs.ServiceConfigs[serviceName].Install = ifInstall;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "selecting services to install, InstallerConfigs maybe outdated");
                throw;
            }
            // Cleared only after a selection has been saved successfully.
            DatabaseAlreadyDefined = false;
            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // The wizard advances only when validation passes and the flags have been written.
            if (ValidateAndSaveChoices())
            {
                Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                System.Windows.Forms.Application.Exit();
            }
        }

        /// <summary>
        /// Forwarded to shared drag helpers; the form is borderless (FormBorderStyle.None), so it
        /// has no title bar to drag by.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

        /// <summary>
        /// Appends to the static list; reached only from the constructor, which runs once through
        /// Instance.
        /// </summary>
        private void SaveDefaultCheckBoxesState()
        {
            foreach(CheckBox cb in groupAll)
            {
                var cbAndState = new Tuple<CheckBox, bool>(cb, cb.Enabled);
                DefaultCheckboxesEnabeledState.Add(cbAndState);
            }
        }

        /// <summary>
        /// Restores Enabled only; a box that ends disabled is also unchecked, while enabled boxes
        /// keep their current checked state.
        /// </summary>
        private static void RestoreDefaultCheckBoxesState()
        {
            foreach (var cbAndState in DefaultCheckboxesEnabeledState)
            {
                cbAndState.Item1.Enabled = cbAndState.Item2;
                if (!cbAndState.Item1.Enabled)
                {
                    cbAndState.Item1.Checked = false;
                }
            }
        }

        /// <summary>
        /// Holding Control while double-clicking the form background makes cbSimHue visible.
        /// </summary>
        private void Double_Click(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                cbSimHue.Visible = true;
            }
        }

        /// <summary>
        /// Called only while setting up UPDATE_VERSION; if any of the three listed services is
        /// installed, it shows the red warning label with fixed text.
        /// </summary>
        private static void DetermineWarningMessage()
        {
            if (PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTPRINTER.ToString()) ||
            PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTRPC.ToString()) ||
            PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTRFID.ToString()))
            {
                instance.warningMessage.Visible = true;
                instance.warningMessage.Text = "MQTT Printer, MQTT RPC and MQTT RFID will be uninstalled and the new MQTT Simulator will need to be installed manually";
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MS, LS, FSS, the PA boxes and cbSqlDb sit in the flow panel, while the simulator and
        /// admin boxes are placed directly on the form. Most service boxes start checked, but
        /// cbSimHue and cbPAOnvif start unchecked.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectComponents));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblDescription = new Label();
            cbMS = new CheckBox();
            cbLS = new CheckBox();
            cbSimHue = new CheckBox();
            cbSimMqtt = new CheckBox();
            cbPARest = new CheckBox();
            cbPAMqtt = new CheckBox();
            cbPAMqttRpc = new CheckBox();
            label7 = new Label();
            cbFSS = new CheckBox();
            cbSimMqttSensor = new CheckBox();
            cbSimGenThermal = new CheckBox();
            cbPASnmp = new CheckBox();
            componentFlowLayout = new FlowLayoutPanel();
            cbSqlDb = new CheckBox();
            cbPAOnvif = new CheckBox();
            warningMessage = new Label();
            cbAdminUtility = new CheckBox();

            componentFlowLayout.SuspendLayout();
            SuspendLayout();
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
            // btnCancel
            // 
            btnCancel.BackColor = Color.White;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.FlatAppearance.BorderSize = 0;
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnBack
            // 
            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += BtnNext_Click;
            // 
            // lblDescription
            // 
            resources.ApplyResources(lblDescription, "lblDescription");
            lblDescription.Name = "lblDescription";
            // 
            // cbMS
            // 
            resources.ApplyResources(cbMS, "cbMS");
            cbMS.Checked = true;
            cbMS.CheckState = CheckState.Checked;
            cbMS.Name = "cbMS";
            cbMS.UseVisualStyleBackColor = true;
            cbMS.CheckedChanged += CheckboxClickHandler;
            // 
            // cbLS
            // 
            resources.ApplyResources(cbLS, "cbLS");
            cbLS.Checked = true;
            cbLS.CheckState = CheckState.Checked;
            cbLS.Name = "cbLS";
            cbLS.UseVisualStyleBackColor = true;
            cbLS.CheckedChanged += CheckboxClickHandler;
            // 
            // cbSimHue
            // 
            resources.ApplyResources(cbSimHue, "cbSimHue");
            cbSimHue.Name = "cbSimHue";
            cbSimHue.UseVisualStyleBackColor = true;
            cbSimHue.CheckedChanged += CheckboxClickHandler;
            // 
            // cbSimMqtt
            // 
            resources.ApplyResources(cbSimMqtt, "cbSimMqtt");
            cbSimMqtt.Checked = true;
            cbSimMqtt.CheckState = CheckState.Checked;
            cbSimMqtt.Name = "cbSimMqtt";
            cbSimMqtt.UseVisualStyleBackColor = true;
            cbSimMqtt.CheckedChanged += CheckboxClickHandler;
            // 
            // cbPARest
            // 
            resources.ApplyResources(cbPARest, "cbPARest");
            cbPARest.Checked = true;
            cbPARest.CheckState = CheckState.Checked;
            cbPARest.Name = "cbPARest";
            cbPARest.UseVisualStyleBackColor = true;
            cbPARest.CheckedChanged += CheckboxClickHandler;
            // 
            // cbPAMqtt
            // 
            resources.ApplyResources(cbPAMqtt, "cbPAMqtt");
            cbPAMqtt.Checked = true;
            cbPAMqtt.CheckState = CheckState.Checked;
            cbPAMqtt.Name = "cbPAMqtt";
            cbPAMqtt.UseVisualStyleBackColor = true;
            cbPAMqtt.CheckedChanged += CheckboxClickHandler;
            // 
            // cbPAMqttRpc
            // 
            resources.ApplyResources(cbPAMqttRpc, "cbPAMqttRpc");
            cbPAMqttRpc.Checked = true;
            cbPAMqttRpc.CheckState = CheckState.Checked;
            cbPAMqttRpc.Name = "cbPAMqttRpc";
            cbPAMqttRpc.UseVisualStyleBackColor = true;
            cbPAMqttRpc.CheckedChanged += CheckboxClickHandler;
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // cbFSS
            // 
            resources.ApplyResources(cbFSS, "cbFSS");
            cbFSS.Checked = true;
            cbFSS.CheckState = CheckState.Checked;
            cbFSS.Name = "cbFSS";
            cbFSS.UseVisualStyleBackColor = true;
            cbFSS.CheckedChanged += CheckboxClickHandler;
            // 
            // cbSimMqttSensor
            // 
            resources.ApplyResources(cbSimMqttSensor, "cbSimMqttSensor");
            cbSimMqttSensor.Checked = true;
            cbSimMqttSensor.CheckState = CheckState.Checked;
            cbSimMqttSensor.Name = "cbSimMqttSensor";
            cbSimMqttSensor.UseVisualStyleBackColor = true;
            cbSimMqttSensor.CheckedChanged += CheckboxClickHandler;
            // 
            // cbSimGenThermal
            // 
            resources.ApplyResources(cbSimGenThermal, "cbSimGenThermal");
            cbSimGenThermal.Checked = true;
            cbSimGenThermal.CheckState = CheckState.Checked;
            cbSimGenThermal.Name = "cbSimGenThermal";
            cbSimGenThermal.UseVisualStyleBackColor = true;
            cbSimGenThermal.CheckedChanged += CheckboxClickHandler;
            // 
            // cbPASnmp
            // 
            resources.ApplyResources(cbPASnmp, "cbPASnmp");
            cbPASnmp.Checked = true;
            cbPASnmp.CheckState = CheckState.Checked;
            cbPASnmp.Name = "cbPASnmp";
            cbPASnmp.UseVisualStyleBackColor = true;
            cbPASnmp.CheckedChanged += CheckboxClickHandler;
            // 
            // componentFlowLayout
            // 
            resources.ApplyResources(componentFlowLayout, "componentFlowLayout");
            componentFlowLayout.Controls.Add(cbSqlDb);
            componentFlowLayout.Controls.Add(cbMS);
            componentFlowLayout.Controls.Add(cbLS);
            componentFlowLayout.Controls.Add(cbFSS);
            componentFlowLayout.Controls.Add(cbPARest);
            componentFlowLayout.Controls.Add(cbPAMqtt);
            componentFlowLayout.Controls.Add(cbPAMqttRpc);
            componentFlowLayout.Controls.Add(cbPASnmp);
            componentFlowLayout.Controls.Add(cbPAOnvif);
            componentFlowLayout.Name = "componentFlowLayout";
            // 
            // cbSqlDb
            // 
            resources.ApplyResources(cbSqlDb, "cbSqlDb");
            cbSqlDb.Checked = true;
            cbSqlDb.CheckState = CheckState.Checked;
            cbSqlDb.Name = "cbSqlDb";
            cbSqlDb.UseVisualStyleBackColor = true;
            // 
            // cbPAOnvif
            // 
            resources.ApplyResources(cbPAOnvif, "cbPAOnvif");
            cbPAOnvif.Name = "cbPAOnvif";
            cbPAOnvif.UseVisualStyleBackColor = true;
            cbPAOnvif.CheckedChanged += CheckboxClickHandler;
            // 
            // warningMessage
            // 
            resources.ApplyResources(warningMessage, "warningMessage");
            warningMessage.ForeColor = Color.Red;
            warningMessage.Name = "warningMessage";
            // 
            // cbAdminUtility
            // 
            resources.ApplyResources(cbAdminUtility, "cbAdminUtility");
            cbAdminUtility.Checked = true;
            cbAdminUtility.CheckState = CheckState.Checked;
            cbAdminUtility.Name = "cbAdminUtility";
            cbAdminUtility.UseVisualStyleBackColor = true;
            cbAdminUtility.CheckedChanged += CheckboxClickHandler;
            // 
            // SelectComponents
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            Controls.Add(cbAdminUtility);
            Controls.Add(warningMessage);
            Controls.Add(cbSimGenThermal);
            Controls.Add(cbSimMqttSensor);
            Controls.Add(label7);
            Controls.Add(cbSimMqtt);
            Controls.Add(cbSimHue);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lblDescription);
            Controls.Add(componentFlowLayout);
            FormBorderStyle = FormBorderStyle.None;
            KeyPreview = true;
            MaximizeBox = false;
            Name = "SelectComponents";
            DoubleClick += Double_Click;
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            componentFlowLayout.ResumeLayout(false);
            componentFlowLayout.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
