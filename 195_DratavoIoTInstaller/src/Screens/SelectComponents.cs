/*
 * Shows the installer wizard's component-selection screen as a single form that is created on
 * first use, and writes the user's choices into InstallerConfigs.ServiceConfigs before moving on.
 * The checkboxes are split into a core group and a non-core group. The core boxes are always all
 * checked or all unchecked together, while each non-core box is independent. In update and
 * uninstall modes, every read of Instance rebuilds the description text and the checkbox states
 * from the services that WMI reports under the configured name prefix. Next first checks that at
 * least one box is ticked, then saves one Install flag per service and hands control to
 * Navigation.
 */
using Dratavo.IoT.Common;
using Dratavo.IoT.Installer.Common;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    public class SelectComponents : BaseInstallForm
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Installer");

        // Singleton pattern
        private static SelectComponents instance;

        /// <summary>
        /// Core checkboxes, kept in step by CheckboxClickHandler; during update or uninstall they
        /// are checked only if the master service is found.
        /// </summary>
        private List<CheckBox> groupCore;
        private List<CheckBox> groupAll;
        /// <summary>
        /// Checkboxes that can be toggled on their own; together with groupCore they make up
        /// groupAll, which the at-least-one check scans.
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
        private CheckBox cbSimHC;
        private CheckBox cbSimHue;
        private CheckBox cbSimMqttPrinter;
        private CheckBox cbPARest;
        private CheckBox cbPAMqtt;
        private Label label7;
        private CheckBox cbFSS;
        private CheckBox cbSimMqttSensor;

        private SelectComponents()
        {
            // Must run before the group lists are built, because it creates the checkbox objects
            // those lists hold; before this call the fields are still null.
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel,ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            groupCore = new List<CheckBox>();
            groupCore.Add(cbMS);
            groupCore.Add(cbLS);
            groupCore.Add(cbFSS);

            groupNonCore = new List<CheckBox>();
            groupNonCore.Add(cbPAMqtt);
            groupNonCore.Add(cbPARest);
            groupNonCore.Add(cbSimHC);
            groupNonCore.Add(cbSimHue);
            groupNonCore.Add(cbSimMqttPrinter);
            groupNonCore.Add(cbSimMqttSensor);
            
            groupAll = new List<CheckBox>();
            groupAll.AddRange(groupCore);
            groupAll.AddRange(groupNonCore);
        }

        internal static SelectComponents Instance
        {
            get
            {
                // The form is created once and then reused, so checkbox edits from an earlier
                // visit persist unless the mode branches below overwrite them.
                if (instance == null)
                {
                    instance = new SelectComponents();
                }

                // In update or uninstall mode the checkboxes are reset on every access; in any
                // other mode they keep the designer's all-checked defaults or the user's last
                // choice.
                if (InstallerConfigs.SetupMethod == InstallMode.UPDATE)
                {
                    instance.lblDescription.Text = Properties.Resources.SelectComponents_Description;
                    SetCheckboxesAccordingToCurrentlyInstalledServices(InstallMode.UPDATE);
                }
                else if (InstallerConfigs.SetupMethod == InstallMode.UNINSTALL)
                {
                    instance.lblDescription.Text = Properties.Resources.SelectComponents_UninstallDescription;
                    SetCheckboxesAccordingToCurrentlyInstalledServices(InstallMode.UNINSTALL);
                }

                return instance;
            }
        }

        /// <summary>
        /// Set checkboxes according to the already installed services
        /// </summary>
        private static void SetCheckboxesAccordingToCurrentlyInstalledServices(InstallMode installMode)
        {
            // Core boxes are always locked here, so during update or uninstall their state comes
            // only from whether the master service is found.
            instance.groupCore.ForEach(cb => cb.Enabled = false);

            // Non-core boxes stay editable when updating, but are locked when uninstalling, so on
            // uninstall their state is fixed to what WMI reports.
            if (installMode == InstallMode.UPDATE)
            {
                instance.groupNonCore.ForEach(cb => cb.Enabled = true);
            }
            else
            {
                instance.groupNonCore.ForEach(cb => cb.Enabled = false);
            }

            List<WMIServiceDescription> serviceInfo = WMIServiceHelper.GetServiceInfo(InstallerConfigs.ServiceNamePrefix);
            // True when any listed service has the master service's name; this single flag decides
            // the state of all three core boxes.
            bool masterServiceRunning = serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.MASTER_SERVICE.ToString());

            // For cbMS both arguments are the same flag. For the other core boxes
            // SetCheckboxForUpdate ignores their own flag, so if the master service is listed but
            // the logger is not, cbLS is still checked.
            instance.SetCheckboxForUpdate(instance.cbMS, masterServiceRunning, masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbLS, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.LOGGER_SERVICE.ToString()), masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbFSS, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.FIRMWARE_SERVICE.ToString()), masterServiceRunning);

            // Each non-core box is checked exactly when its own service name appears in the list.
            instance.SetCheckboxForUpdate(instance.cbSimHC, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.SIMULATOR_HOME_CONNECT.ToString()), masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbSimHue, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.SIMULATOR_HUE.ToString()), masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbSimMqttPrinter, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.SIMULATOR_MQTT_PRINTER.ToString()), masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbSimMqttSensor, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.SIMULATOR_MQTT_SENSOR.ToString()), masterServiceRunning);

            instance.SetCheckboxForUpdate(instance.cbPAMqtt, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.PA_MQTT.ToString()), masterServiceRunning);
            instance.SetCheckboxForUpdate(instance.cbPARest, serviceInfo.Any(x => x.ServiceName == ServiceNamesEnum.PA_REST.ToString()), masterServiceRunning);
        }

        /// <summary>
        /// Detaches the group handler around the assignment, so the core-group sync started by one
        /// click does not re-enter itself for each box it changes.
        /// </summary>
        private void SetCheckedNoEvent(CheckBox cb, bool state)
        {
            cb.CheckedChanged -= CheckboxClickHandler;
            cb.Checked = state;
            cb.CheckedChanged += CheckboxClickHandler;
        }

        /// <summary>
        /// Core boxes take parentRunning and ignore state; non-core boxes take state. The handler
        /// is detached so that this programmatic reset does not trigger the core-group sync.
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
        /// Wired to every checkbox by InitializeComponent, but it acts only for core boxes.
        /// Unchecking cbLS, for example, also unchecks cbMS and cbFSS, while clicking a non-core
        /// box changes nothing else.
        /// </summary>
        private void CheckboxClickHandler(object sender, EventArgs e)
        {
            CheckBox clickedBox = (CheckBox)sender;
            if (groupCore.Contains(clickedBox))
            {
                groupCore.ForEach(cb => SetCheckedNoEvent(cb, clickedBox.Checked));
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // Blocks Next when no box in either group is checked, showing a message and keeping
            // the user on this screen.
            if (groupAll.FindAll(x => x.Checked).Count == 0)
            {
                MessageBox.Show(Properties.Resources.SelectComponents_SelectOne);
                return false;
            }

            // Each indexer lookup needs its service key to be present in ServiceConfigs. Flags
            // written before a failing lookup stay written, and the exception is logged and then
            // rethrown to the caller.
            try
            {
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MASTER_SERVICE].Install = cbMS.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.LOGGER_SERVICE].Install = cbLS.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.FIRMWARE_SERVICE].Install = cbFSS.Checked;

                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SIMULATOR_HOME_CONNECT].Install = cbSimHC.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SIMULATOR_HUE].Install = cbSimHue.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SIMULATOR_MQTT_PRINTER].Install = cbSimMqttPrinter.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SIMULATOR_MQTT_SENSOR].Install = cbSimMqttSensor.Checked;

                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.PA_MQTT].Install = cbPAMqtt.Checked;
                InstallerConfigs.ServiceConfigs[ServiceNamesEnum.PA_REST].Install = cbPARest.Checked;
            }
            catch (Exception ex)
            {
                Log.Error("selecting services to install", ex);
                throw;
            }

            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // Navigation advances only after the choices have been saved.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        #region Form Drag

        /// <summary>
        /// The form has no border, so these handlers forward mouse events to the drag helpers to
        /// let the user move the window.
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
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// All nine checkboxes start checked and share CheckboxClickHandler. Their texts and layout
        /// come from the form's resources through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(SelectComponents));
            this.btnViewLog = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnNext = new Button();
            this.lblDescription = new Label();
            this.cbMS = new CheckBox();
            this.cbLS = new CheckBox();
            this.cbSimHC = new CheckBox();
            this.cbSimHue = new CheckBox();
            this.cbSimMqttPrinter = new CheckBox();
            this.cbPARest = new CheckBox();
            this.cbPAMqtt = new CheckBox();
            this.label7 = new Label();
            this.cbFSS = new CheckBox();
            this.cbSimMqttSensor = new CheckBox();
            this.SuspendLayout();
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.Cursor = Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = Color.White;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new EventHandler(this.BtnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            // 
            // lblDescription
            // 
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            // 
            // cbMS
            // 
            resources.ApplyResources(this.cbMS, "cbMS");
            this.cbMS.Checked = true;
            this.cbMS.CheckState = CheckState.Checked;
            this.cbMS.Name = "cbMS";
            this.cbMS.UseVisualStyleBackColor = true;
            this.cbMS.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbLS
            // 
            resources.ApplyResources(this.cbLS, "cbLS");
            this.cbLS.Checked = true;
            this.cbLS.CheckState = CheckState.Checked;
            this.cbLS.Name = "cbLS";
            this.cbLS.UseVisualStyleBackColor = true;
            this.cbLS.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbSimHC
            // 
            resources.ApplyResources(this.cbSimHC, "cbSimHC");
            this.cbSimHC.Checked = true;
            this.cbSimHC.CheckState = CheckState.Checked;
            this.cbSimHC.Name = "cbSimHC";
            this.cbSimHC.UseVisualStyleBackColor = true;
            this.cbSimHC.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbSimHue
            // 
            resources.ApplyResources(this.cbSimHue, "cbSimHue");
            this.cbSimHue.Checked = true;
            this.cbSimHue.CheckState = CheckState.Checked;
            this.cbSimHue.Name = "cbSimHue";
            this.cbSimHue.UseVisualStyleBackColor = true;
            this.cbSimHue.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbSimMqttPrinter
            // 
            resources.ApplyResources(this.cbSimMqttPrinter, "cbSimMqttPrinter");
            this.cbSimMqttPrinter.Checked = true;
            this.cbSimMqttPrinter.CheckState = CheckState.Checked;
            this.cbSimMqttPrinter.Name = "cbSimMqttPrinter";
            this.cbSimMqttPrinter.UseVisualStyleBackColor = true;
            this.cbSimMqttPrinter.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbPARest
            // 
            resources.ApplyResources(this.cbPARest, "cbPARest");
            this.cbPARest.Checked = true;
            this.cbPARest.CheckState = CheckState.Checked;
            this.cbPARest.Name = "cbPARest";
            this.cbPARest.UseVisualStyleBackColor = true;
            this.cbPARest.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbPAMqtt
            // 
            resources.ApplyResources(this.cbPAMqtt, "cbPAMqtt");
            this.cbPAMqtt.Checked = true;
            this.cbPAMqtt.CheckState = CheckState.Checked;
            this.cbPAMqtt.Name = "cbPAMqtt";
            this.cbPAMqtt.UseVisualStyleBackColor = true;
            this.cbPAMqtt.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            // 
            // cbFSS
            // 
            resources.ApplyResources(this.cbFSS, "cbFSS");
            this.cbFSS.Checked = true;
            this.cbFSS.CheckState = CheckState.Checked;
            this.cbFSS.Name = "cbFSS";
            this.cbFSS.UseVisualStyleBackColor = true;
            this.cbFSS.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // cbSimMqttSensor
            // 
            resources.ApplyResources(this.cbSimMqttSensor, "cbSimMqttSensor");
            this.cbSimMqttSensor.Checked = true;
            this.cbSimMqttSensor.CheckState = CheckState.Checked;
            this.cbSimMqttSensor.Name = "cbSimMqttSensor";
            this.cbSimMqttSensor.UseVisualStyleBackColor = true;
            this.cbSimMqttSensor.CheckedChanged += new EventHandler(this.CheckboxClickHandler);
            // 
            // SelectComponents
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.BackgroundImage = Properties.Resources.installer_background;
            this.Controls.Add(this.cbSimMqttSensor);
            this.Controls.Add(this.cbFSS);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cbPAMqtt);
            this.Controls.Add(this.cbPARest);
            this.Controls.Add(this.cbSimMqttPrinter);
            this.Controls.Add(this.cbSimHue);
            this.Controls.Add(this.cbSimHC);
            this.Controls.Add(this.cbLS);
            this.Controls.Add(this.cbMS);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblDescription);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "SelectComponents";
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
