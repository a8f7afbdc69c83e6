using System;
using System.Collections.Generic;
using System.ComponentModel;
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
    /// Screen for configuring the generic thermal sim server address.
    /// </summary>
    public class ConfigureGenericThermalSim : BaseInstallForm
    {
        /// <summary>
        /// The one form reused across visits, so text typed here is still present when the user
        /// navigates back to this screen.
        /// </summary>
        private static ConfigureGenericThermalSim instance;
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigureGenericThermalSim));
        /// <summary>
        /// Key used both for the override written on Next and for the value read from the
        /// AppSettings section during an update.
        /// </summary>
        private const string ServerAddressConfigName = "ServerAddress";
        private const string PortConfigName = "Port";

        private IContainer components;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private Label label7;
        private Label label3;
        private Label lblAddress;
        private Label lblPort;
        private TextBox txtPort;
        private TextBox txtServer;
        private Label label2;
        private Label label1;
        
        /// <summary>
        ///     Create this page from the designer.
        /// </summary>
        private ConfigureGenericThermalSim()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            // Load fires on first display, after the getter has run. The getter acts only when
            // Server is installed and the prefill only when it is not, so at most one of them
            // fills the boxes.
            Load += PrepopulateInputsOnUpdate;
        }

        /// <summary>
        ///     Singleton instance of the screen.
        /// </summary>
        internal static ConfigureGenericThermalSim Instance
        {
            get
            {
                // The form is built on the first access only; later accesses reuse it.
                if (instance == null)
                {
                    instance = new ConfigureGenericThermalSim();
                }

                // Checked on every access, but only blank boxes are filled, so values the user
                // already typed are kept.
                if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Server].Install)
                {
                    if (string.IsNullOrWhiteSpace(instance.txtServer.Text))
                    {
                        instance.txtServer.Text = InstallerConfigs.InstanceHostName;
                    }
                    
                    if (string.IsNullOrWhiteSpace(instance.txtPort.Text))
                    {
                        // A port saved earlier in ConfigOverrides, for example by a previous pass
                        // through Next, takes priority over the fallback below.
                        if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.GenericThermalSimulator].ConfigOverrides.ContainsKey(PortConfigName))
                        {
                            instance.txtPort.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.GenericThermalSimulator].ConfigOverrides[PortConfigName];
                        }
                        else
                        {
                            instance.txtPort.Text = "5682"; //Default port value
                        }
                    }
                }

                return instance;
            }
        }

        private void PrepopulateInputsOnUpdate(object sender, EventArgs eventArgs)
        {
            var configs = InstallerConfigs;

            // Returns unless this is an update in which Server is not being installed; otherwise
            // the boxes keep whatever the getter put in them.
            if (!configs.SetupMethod.IsUpdate() || configs.ServiceConfigs[ServiceNamesEnum.Server].Install)
            {
                return;
            }

            try
            {
                // The wait cursor is reset in the finally block, even when reading the file
                // throws.
                Cursor = Cursors.WaitCursor;
                var jsonPath = Paths.GetPathForAppConfigJson(configs.ServiceConfigs[ServiceNamesEnum.GenericThermalSimulator].AppSettingsDestinationPath);
                PrefillFromAppConfig(jsonPath);
            }
            catch (Exception e)
            {
                // A failure here only logs a warning; the screen still opens, possibly with empty
                // inputs.
                Log.Warning(e, "Could not pre-populate generic thermal sim inputs");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        private void PrefillFromAppConfig(string jsonPath)
        {
            // With no settings path there is nothing to read, and the inputs stay as they are.
            if (string.IsNullOrWhiteSpace(jsonPath))
            {
                return;
            }

            try
            {
                var jsonConfig = new JsonConfig(Log.Wrap());
                var settingKeys = new List<string> { ServerAddressConfigName, PortConfigName };
                // Both keys are read from the "AppSettings" section of the JSON file.
                var settingValues = jsonConfig.ExtractSettingFromJsonFile<string>(jsonPath, settingKeys, "AppSettings");
                txtServer.Text = new Uri(settingValues[ServerAddressConfigName]).Host;
                txtPort.Text = settingValues[PortConfigName];
            }
            catch (Exception e)
            {
                Log.Warning(e, "Could not pre-populate generic thermal sim inputs");
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // Make sure that a server has been specified.
            if (string.IsNullOrWhiteSpace(txtServer.Text))
            {
                MessageBox.Show(Resources.ConfigureGenericThermalSim_AddressRequired);
                return false;
            }

            // Make sure that a port has been specified.
            if (string.IsNullOrWhiteSpace(txtPort.Text))
            {
                MessageBox.Show(Resources.ConfigureGenericThermalSim_PortRequired);
                return false;
            }

            // Remove protocol from address, if any.
            var parts = txtServer.Text.Split(new[] { "://" }, StringSplitOptions.None);
            if (parts.Length > 1)
            {
                txtServer.Text = parts[1];
            }

            // Make sure the formatting is correct
            if (!Uri.TryCreate($"https://{txtServer.Text}:{txtPort.Text}/", UriKind.Absolute, out var uriResult) || uriResult.Scheme != Uri.UriSchemeHttps)
            {
                // Reached when host and port do not form an absolute https URI, e.g. the port
                // "abc" or "70000", or a host containing spaces.
                MessageBox.Show(Resources.ConfigureWHR_ValidUrl);
                return false;
            }

            InstallerConfigs.ServiceConfigs[ServiceNamesEnum.GenericThermalSimulator].ConfigOverrides[ServerAddressConfigName] = $"https://{txtServer.Text}";
            InstallerConfigs.ServiceConfigs[ServiceNamesEnum.GenericThermalSimulator].ConfigOverrides[PortConfigName] = $"{txtPort.Text}";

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
            // Navigation happens only after validation has passed and the overrides have been
            // written.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application closes only if MaybeExit returns true.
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
            // InitializeComponent never assigns components, so it can stay null here; the base
            // Dispose runs either way.
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies their layout and text from the form's resources, and wires
        /// the button and mouse handlers. Layout is suspended while the controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureGenericThermalSim));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            label7 = new Label();
            label3 = new Label();
            lblAddress = new Label();
            lblPort = new Label();
            txtPort = new TextBox();
            txtServer = new TextBox();
            label2 = new Label();
            label1 = new Label();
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
            // lblAddress
            // 
            resources.ApplyResources(lblAddress, "lblAddress");
            lblAddress.Name = "lblAddress";
            // 
            // lblPort
            // 
            resources.ApplyResources(lblPort, "lblPort");
            lblPort.Name = "lblPort";
            // 
            // txtPort
            // 
            resources.ApplyResources(txtPort, "txtPort");
            txtPort.Name = "txtPort";
            // 
            // txtServer
            // 
            resources.ApplyResources(txtServer, "txtServer");
            txtServer.Name = "txtServer";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // ConfigureGenericThermalSim
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            Controls.Add(label1);
            Controls.Add(label2);
            Controls.Add(txtServer);
            Controls.Add(txtPort);
            Controls.Add(lblPort);
            Controls.Add(lblAddress);
            Controls.Add(label3);
            Controls.Add(label7);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureGenericThermalSim";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
