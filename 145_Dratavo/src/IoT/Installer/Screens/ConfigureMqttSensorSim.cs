/*
 * Collects the MQTT broker host, port and tenant ID for the MQTT sensor simulator and stores them
 * as raw text in that service's ConfigOverrides. The Instance getter reuses one form and, when
 * Server is being installed, fills blank host and port boxes from earlier overrides, falling back
 * to the instance host name and a default port. On each access it also decides whether the tenant
 * box is shown, read-only or cleared, based on GetTenantIdRequired and the Server install flag. On
 * Load during an update without a Server install, all three values are read back from the
 * AppSettings JSON. Next enforces the tenant rules, requires a host and a port, then saves all
 * three values.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;
using Serilog;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Properties;

namespace Dratavo.IoT.Installer.Screens
{
    /// <summary>
    /// Screen for configuring the MQTT sim server address.
    /// </summary>
    public class ConfigureMqttSensorSim : BaseInstallForm
    {
        /// <summary>
        /// The one form reused across visits; its text boxes keep what the user typed between
        /// navigations.
        /// </summary>
        private static ConfigureMqttSensorSim instance;
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigureMqttSensorSim));
        /// <summary>
        /// These lowercase keys name both the override entries written on Next and the AppSettings
        /// values read during an update.
        /// </summary>
        private const string ServerAddressConfigName = "server";
        private const string PortConfigName = "port";
        private const string TenantIdConfigName = "tenant_id";

        private IContainer components;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private Label label7;
        private Label label3;
        private Label label1;
        private TextBox txtInstanceId;
        private Label label2;
        private Label label4;
        private TextBox txtConnectPort;
        private TextBox txtConnectServer;
        
        /// <summary>
        ///     Create this page from the designer.
        /// </summary>
        private ConfigureMqttSensorSim()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            Load += PrepopulateInputsOnUpdate;
        }

        /// <summary>
        ///     Singleton instance of the screen.
        /// </summary>
        [SuppressMessage(category: "ReSharper", checkId: "AssignNullToNotNullAttribute",
                         Justification = "The source file must be locatable")]
        internal static ConfigureMqttSensorSim Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigureMqttSensorSim();
                }
                
                if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Server].Install)
                {
                    if (string.IsNullOrWhiteSpace(instance.txtConnectServer.Text))
                    {
                        // A broker address saved in ConfigOverrides, e.g. on an earlier pass
                        // through Next, is used before the instance host name.
                        if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides.ContainsKey(ServerAddressConfigName))
                        {
                            instance.txtConnectServer.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides[ServerAddressConfigName];
                        }
                        else
                        {
                            instance.txtConnectServer.Text = InstallerConfigs.InstanceHostName;
                        }
                    }
                    
                    if (string.IsNullOrWhiteSpace(instance.txtConnectPort.Text))
                    {
                        if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides.ContainsKey(PortConfigName))
                        {
                            instance.txtConnectPort.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides[PortConfigName];
                        }
                        else
                        {
                            // Used as the port only when no port override has been stored yet.
                            instance.txtConnectPort.Text = 8883.ToString(); //Default port value
                        }
                    }
                }


                // Recomputed on every access: the box is locked only when a tenant ID is already
                // known and Server is being installed.
                instance.txtInstanceId.ReadOnly = !string.IsNullOrEmpty(InstallerConfigs.TenantId) && InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Server].Install;
                // There are three outcomes. If no tenant ID is required, the box is cleared and
                // hidden. With Server installed and a blank box, it is filled and shown. Without a
                // Server install, the text is cleared and visibility is left as it is.
                if (InstallerConfigs.GetTenantIdRequired() != InstallerExtras.EnumTenantIdRequired.NONE)
                {
                    if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Server].Install && string.IsNullOrWhiteSpace(instance.txtInstanceId.Text))
                    {
                        //onprem/docker update prefill tenant id input location with required partition
                        var overrides = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides;
                        // Because && binds tighter than ||, this reads as (neither key found) ||
                        // tenant blank. "mqttServer.tenantId" is tried first, then
                        // "mqttServer.tenant_id". If "mqttServer.tenantId" exists but is "", the
                        // second key is not tried and InstallerConfigs.TenantId is used.
                        if (!overrides.TryGetValue("mqttServer.tenantId", out var tenant) && !overrides.TryGetValue("mqttServer.tenant_id", out tenant) || string.IsNullOrWhiteSpace(tenant))
                        {
                            tenant = InstallerConfigs.TenantId;
                        }

                        instance.txtInstanceId.Text = tenant;
                        // The box and its label are shown together, so the filled value is
                        // visible.
                        instance.txtInstanceId.Visible = true;
                        instance.label1.Visible = true;
                    }
                    else if (!InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Server].Install)
                    {
                        //fresh install just hide this, using own server config tenantId (its input location already hidden)
                        instance.txtInstanceId.Text = "";
                    }
                }
                else
                {
                    //disabled and hide tenant id input if tenantId not required (partitions/tenant-id not found in add-on/config)
                    instance.txtInstanceId.Text = "";
                    // The label is hidden along with the box, so no empty caption remains.
                    instance.txtInstanceId.Visible = false;
                    instance.label1.Visible = false;
                }

                return instance;
            }
        }

        private void PrepopulateInputsOnUpdate(object sender, EventArgs eventArgs)
        {
            var configs = InstallerConfigs;

            // Returns unless this is an update in which Server is not being installed.
            if (!configs.SetupMethod.IsUpdate() || configs.ServiceConfigs[ServiceNamesEnum.Server].Install)
            {
                return;
            }

            try
            {
                // The finally block restores the default cursor even when reading the file fails.
                Cursor = Cursors.WaitCursor;
                var jsonPath = Paths.GetPathForAppConfigJson(configs.ServiceConfigs[ServiceNamesEnum.MqttSimulator].AppSettingsDestinationPath);
                PrefillFromAppConfig(jsonPath);
            }
            catch (Exception e)
            {
                // Failures are only logged; the screen still opens with whatever the inputs
                // already hold.
                Log.Warning(e, "Could not pre-populate mqtt sensor sim inputs");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void PrefillFromAppConfig(string jsonPath)
        {
            if (string.IsNullOrWhiteSpace(jsonPath))
            {
                return;
            }

            try
            {
                var jsonConfig = new JsonConfig(Log.Wrap());
                var settingKeys = new List<string> { ServerAddressConfigName, PortConfigName, TenantIdConfigName };
                // All three keys are read from the "AppSettings" section in one call.
                var settingValues = jsonConfig.ExtractSettingFromJsonFile<string>(jsonPath, settingKeys, "AppSettings");
                // Missing keys become empty strings instead of throwing. Values are shown exactly
                // as stored, with no host extraction.
                txtConnectServer.Text = settingValues.GetValueOrDefault(ServerAddressConfigName, string.Empty);
                txtConnectPort.Text = settingValues.GetValueOrDefault(PortConfigName, string.Empty);
                txtInstanceId.Text = settingValues.GetValueOrDefault(TenantIdConfigName, string.Empty);
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not pre-populate mqtt sensor sim inputs");
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // Make sure that a tenant ID has been specified.
            var tenantRequired = InstallerConfigs.GetTenantIdRequired();
            // SPECIFIED_BY_USER requires a tenant ID.
            if (tenantRequired == InstallerExtras.EnumTenantIdRequired.SPECIFIED_BY_USER && string.IsNullOrWhiteSpace(txtInstanceId.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_EmptyTenantId);
                return false;
            }

            // NONE forbids a tenant ID, so any leftover text blocks Next. Any other requirement
            // value accepts the box either blank or filled.
            if (tenantRequired == InstallerExtras.EnumTenantIdRequired.NONE && !string.IsNullOrWhiteSpace(txtInstanceId.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_NonEmptyTenantId);
                return false;
            }

            // Make sure that a server has been specified.
            if (string.IsNullOrWhiteSpace(txtConnectServer.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_MQTTBrokerAddressRequired);
                return false;
            }

            // Make sure that a port has been specified.
            if (string.IsNullOrWhiteSpace(txtConnectPort.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_MQTTBrokerPortRequired);
                return false;
            }

            // All three values are stored exactly as typed, with no URL or port format check. The
            // tenant entry is written even when it is empty.
            var configOverrides = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.MqttSensorSimulator].ConfigOverrides;
            configOverrides[TenantIdConfigName] = txtInstanceId.Text;
            configOverrides[ServerAddressConfigName] = txtConnectServer.Text;
            configOverrides[PortConfigName] = txtConnectPort.Text;
            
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
            // Navigation happens only when validation passes and the overrides have been written.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The installer exits only if MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }
        /// <summary>
        /// Mouse events on the borderless form are forwarded to the base class drag helpers.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) => MouseDownDrag(sender, e);
        private void OnMouseMove(object sender, MouseEventArgs e) => MouseMoveDrag(sender, e);
        private void OnMouseUp(object sender, MouseEventArgs e) => MouseUpDrag(sender, e);

        /// <summary>
        ///     Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // InitializeComponent never assigns components, so it can stay null; the base Dispose
            // runs regardless.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, applies their resource-based layout and text, and hooks up the
        /// button and mouse handlers while layout is suspended.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureMqttSensorSim));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            label7 = new Label();
            label3 = new Label();
            label1 = new Label();
            txtInstanceId = new TextBox();
            label2 = new Label();
            label4 = new Label();
            txtConnectPort = new TextBox();
            txtConnectServer = new TextBox();
            SuspendLayout();
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = Color.White;
            btnViewLog.Cursor = Cursors.Default;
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
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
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
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // txtInstanceId
            // 
            resources.ApplyResources(txtInstanceId, "txtInstanceId");
            txtInstanceId.Name = "txtInstanceId";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // txtConnectPort
            // 
            resources.ApplyResources(txtConnectPort, "txtConnectPort");
            txtConnectPort.Name = "txtConnectPort";
            // 
            // txtConnectServer
            // 
            resources.ApplyResources(txtConnectServer, "txtConnectServer");
            txtConnectServer.Name = "txtConnectServer";
            // 
            // ConfigureMqttSensorSim
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            Controls.Add(txtConnectServer);
            Controls.Add(txtConnectPort);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(label3);
            Controls.Add(label1);
            Controls.Add(txtInstanceId);
            Controls.Add(label7);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureMqttSensorSim";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
