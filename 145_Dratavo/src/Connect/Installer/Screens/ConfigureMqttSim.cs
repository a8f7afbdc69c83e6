/*
 * Drives the installer screen that collects the MQTT simulator settings: the simulator's own
 * address and port, the MQTT broker address, port and login, the tenant id, and two optional
 * certificate files with passwords. The Instance getter creates the single form on first use and,
 * on every access, refills empty boxes with defaults and sets the tenant id box's visibility and
 * read-only state. On an update, the Load handler first reads the values already installed from
 * the simulator's app config JSON. Next runs ValidateAndSaveChoices, which writes the inputs into
 * the simulator's ConfigOverrides only when every check passes, and then moves to the next screen.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Dratavo.Connect.Common.Encryption;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;
using Serilog;

namespace Dratavo.Connect.Installer.Screens
{
    public partial class ConfigureMqttSim : BaseInstallForm
    {
        /// <summary>
        /// Logger tagged with this form type; every pre-population failure is logged as a warning
        /// through it.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext<ConfigureMqttSim>();
        /// <summary>
        /// Backing field for the lazily created single form, so typed values survive Back and Next
        /// navigation.
        /// </summary>
        private static ConfigureMqttSim instance;

        /// <summary>
        /// Private so that the Instance getter is the only way to get the form.
        /// </summary>
        private ConfigureMqttSim()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            // Subscribed once here; WinForms raises Load before the form is first shown, so
            // pre-population from an installed config happens at most once for the single form.
            Load += PrepopulateInputsOnUpdate;
        }

        internal static ConfigureMqttSim Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigureMqttSim();
                }
                // Puts the installer's host name into the server box only on a fresh install that
                // also installs SOTICONNECTMS, and only while the box is blank, so user edits are
                // kept.
                if (!InstallerConfigs.SetupMethod.IsUpdate() && InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install && string.IsNullOrWhiteSpace(instance.txtServer.Text))
                {
                    instance.txtServer.Text = InstallerConfigs.InstanceHostName;
                }

                if (string.IsNullOrWhiteSpace(instance.txtPort.Text))
                {
                    // Takes the "Port" override when one exists, which includes a port saved by an
                    // earlier Next on this screen; otherwise it falls back to the literal 5683.
                    var simHasPortOverride = InstallerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTSIMMQTT, out var simConfig) && simConfig.ConfigOverrides.TryGetValue("Port", out var w) ?
                        w : 5683.ToString();
                    instance.txtPort.Text = simHasPortOverride;
                }

                // The tenant id box is locked only when a tenant id is already known and
                // SOTICONNECTMS is installed.
                instance.txtInstanceId.ReadOnly = !string.IsNullOrEmpty(InstallerConfigs.TenantId) && InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
                switch (InstallerExtras.GetTenantIdRequired(InstallerConfigs))
                {
                    // Not required: the box is emptied and hidden along with its label, which also
                    // lets the NOTREQUIRED check in ValidateAndSaveChoices pass.
                    case InstallerExtras.EnumTenantIdRequired.NOTREQUIRED:
                        instance.txtInstanceId.Text = "";
                        instance.txtInstanceId.Visible = false;
                        instance.lblTenantId.Visible = false;
                        break;
                    case InstallerExtras.EnumTenantIdRequired.UNKNOWN:
                    case InstallerExtras.EnumTenantIdRequired.REQUIRED:
                    default:
                        // The box is made visible again only in this branch; when it already holds
                        // text, its visibility stays as an earlier access left it.
                        if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install && string.IsNullOrWhiteSpace(instance.txtInstanceId.Text))
                        {
                            var instanceIds = InstallerConfigs.TenantId;
                            instance.txtInstanceId.Text = instanceIds;
                            instance.txtInstanceId.Visible = true;
                            instance.lblTenantId.Visible = true;
                        }
                        else if (!InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
                        {
                            // Without SOTICONNECTMS the text is cleared but visibility is left
                            // unchanged.
                            instance.txtInstanceId.Text = "";
                        }
                        //else keep the contents of the textbox
                        break;
                }

                return instance;
            }
        }

        /// <summary>
        /// Load handler that does nothing unless this is an update and the MQTT simulator is being
        /// installed; it finds that service's app config JSON and hands the path to
        /// PrefillFromAppConfig.
        /// </summary>
        private void PrepopulateInputsOnUpdate(object sender, EventArgs eventArgs)
        {
            var installerConfigs = BaseInstallForm.InstallerConfigs;
            if (!installerConfigs.SetupMethod.IsUpdate() || !installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTT].Install) return;

            try
            {
                // The wait cursor is reset in the finally block even when finding the path throws.
                Cursor = Cursors.WaitCursor;
                var jsonPath = Paths.GetPathForAppConfigJson(installerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTT].AppSettingsDestinationPath);
                PrefillFromAppConfig(jsonPath);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate mqtt sim inputs");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads the listed keys from the "AppSettings" section of the JSON and copies them into
        /// the boxes in order; because all assignments share one try, the first exception stops the
        /// remaining ones and keeps boxes already filled.
        /// </summary>
        private void PrefillFromAppConfig(string jsonPath)
        {
            if (string.IsNullOrWhiteSpace(jsonPath)) return;

            try
            {
                var jsonConfig = new JsonConfig(Log.Wrap());
                var requestedValues = new System.Collections.Generic.List<string>
                {
                    "ServerAddress", "Port",
                    "mqttServer.mqttServerAddress", "mqttServer.mqttPort",
                    "encryptionKeySecured", "encryptionCertificateFileName", "mqttServer.mqttLogin", "mqttServer.mqttPasswordSecured",
                    "mqttServer.mqttCaCert", "mqttServer.mqttCaCertPasswordSecured",
                    "mqttServer.mqttCert", "mqttServer.mqttCertPasswordSecured",
                    "mqttServer.tenantId", "mqttServer.tenant_id"
                };

                var settings = jsonConfig.ExtractSettingFromJsonFile<string>(
                    jsonPath,
                    requestedValues,
                    "AppSettings"
                );

                txtServer.Text = new Uri(settings.GetValueOrDefault("ServerAddress", string.Empty)).Host;
                txtPort.Text = settings.GetValueOrDefault("Port", string.Empty);
                txtConnectServer.Text = settings.GetValueOrDefault("mqttServer.mqttServerAddress", string.Empty);
                // The indexer throws when this key is absent, unlike the GetValueOrDefault calls
                // around it.
                txtConnectPort.Text = settings["mqttServer.mqttPort"];
                // GetValueOrDefault without a default returns null for a missing string value, so
                // "tenant_id" is used only when "tenantId" is absent.
                txtInstanceId.Text = settings.GetValueOrDefault("mqttServer.tenantId") ?? settings.GetValueOrDefault("mqttServer.tenant_id", string.Empty);
                txtMqttUsername.Text = settings.GetValueOrDefault("mqttServer.mqttLogin");

                txtMqttRoot.Text = settings.GetValueOrDefault("mqttServer.mqttCaCert");
                txtMqttClient.Text = settings.GetValueOrDefault("mqttServer.mqttCert");

                // Both the encryption key and the certificate file name must be present, or the
                // indexer throws before any password is decrypted.
                ConfigEncryptionUtility utility = new ConfigEncryptionUtility(settings["encryptionKeySecured"],
                    settings["encryptionCertificateFileName"]);
                txtMqttPassword.Text = utility.DecryptConfigValue(settings["mqttServer.mqttPasswordSecured"]);
                txtMqttRootPass.Text = utility.DecryptConfigValue(settings["mqttServer.mqttCaCertPasswordSecured"]);
                txtMqttClientPass.Text = utility.DecryptConfigValue(settings["mqttServer.mqttCertPasswordSecured"]);
            }
            catch (Exception ex)
            {
                // Suppress exceptions when prepopulating to avoid disrupting the installer, but leave a log entry
                Log.Warning(ex, "Could not pre-populate mqtt sim inputs");
            }
        }

        /// <summary>
        /// Checks run in a fixed order and the first failure shows its message and returns false
        /// before anything is written, so ConfigOverrides changes only when every check passes.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            var requirement = InstallerExtras.GetTenantIdRequired(InstallerConfigs);
            if (requirement == InstallerExtras.EnumTenantIdRequired.REQUIRED && string.IsNullOrWhiteSpace(txtInstanceId.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_EmptyTenantId);
                return false;
            }
            // Text the user typed in a tenant id box hidden by the Instance getter still fails
            // here.
            if (requirement == InstallerExtras.EnumTenantIdRequired.NOTREQUIRED && !string.IsNullOrWhiteSpace(txtInstanceId.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_NonEmptyTenantId);
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtConnectServer.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_MQTTBrokerAddressRequired);
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtConnectPort.Text))
            {
                MessageBox.Show(Resources.ConfigureMqttSim_MQTTBrokerPortRequired);
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtServer.Text))
            {
                MessageBox.Show(Resources.ConfigureGenericThermalSim_AddressRequired);
                return false;
            }
            if (string.IsNullOrWhiteSpace(txtPort.Text))
            {
                MessageBox.Show(Resources.ConfigureGenericThermalSim_PortRequired);
                return false;
            }
            var split = txtServer.Text.Split(new[] { "://" }, StringSplitOptions.None);
            if (split.Length > 1)
            {
                txtServer.Text = split[1];
            }
            // Builds a trial URL from host and port, so a non-numeric or out-of-range port such as
            // "abc" fails, and so does a host with characters a URI cannot hold.
            if (!Uri.TryCreate($"https://{txtServer.Text}:{txtPort.Text}/", UriKind.Absolute, out var result) || result.Scheme != Uri.UriSchemeHttps)
            {
                MessageBox.Show(Resources.ConfigureWHR_ValidUrl);
                return false;
            }

            // Each certificate check either passes or returns the message that is then shown.
            var good = ValidateMqttCert(txtMqttRoot.Text, txtMqttRootPass.Text, out var errorMessage);
            if (!good)
            {
                MessageBox.Show(errorMessage);
                return false;
            }
            good = ValidateMqttCert(txtMqttClient.Text, txtMqttClientPass.Text, out errorMessage);
            if (!good)
            {
                MessageBox.Show(errorMessage);
                return false;
            }

            var selections = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTT].ConfigOverrides;
            selections["ServerAddress"] = "https://" + txtServer.Text;
            selections["Port"] = txtPort.Text;

            selections["mqttServer.mqttServerAddress"] = txtConnectServer.Text;
            selections["mqttServer.mqttPort"] = txtConnectPort.Text;

            // Both key spellings get the same value, matching the two keys PrefillFromAppConfig
            // reads.
            selections["mqttServer.tenantId"] = txtInstanceId.Text;
            selections["mqttServer.tenant_id"] = txtInstanceId.Text;

            selections["mqttServer.mqttLogin"] = txtMqttUsername.Text;
            // The text from the box is placed under the Secured key as typed; no encryption
            // happens on this screen.
            selections["mqttServer.mqttPasswordSecured"] = txtMqttPassword.Text;

            selections["mqttServer.mqttCaCert"] = txtMqttRoot.Text;
            selections["mqttServer.mqttCaCertPasswordSecured"] = txtMqttRootPass.Text;

            selections["mqttServer.mqttCert"] = txtMqttClient.Text;
            selections["mqttServer.mqttCertPasswordSecured"] = txtMqttClientPass.Text;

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

        /// <summary>
        /// Navigation happens only after validation has saved the choices.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        /// <summary>
        /// Exits only if MaybeExit confirms, for example after the user agrees to leave.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The three mouse handlers pass events to the base form's drag helpers, which move the
        /// borderless form.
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
        /// Opens a file dialog whose filter depends on whether the certificate must carry a private
        /// key; closing it with anything other than OK leaves the box unchanged.
        /// </summary>
        private void AskFileLocationFor(TextBox targetControl, bool needCertWithPrivateKey)
        {
            var dlgImport = new OpenFileDialog
            {
                Title = Resources.Certificate2_Import_Title,
                Filter = needCertWithPrivateKey ? CertPrivateKeyPasswordProtectedExtensionFilter : CertNoPrivateKeyExtensionFilter
            };
            var result = dlgImport.ShowDialog();
            if (result == DialogResult.OK)
            {
                targetControl.Text = dlgImport.FileName;
            }
        }

        /// <summary>
        /// Both the path and the password may be left empty, since no certificate is an accepted
        /// choice; a password without a path fails, and with a path the file must open with the
        /// given password, or with none when the password is empty.
        /// </summary>
        private static bool ValidateMqttCert(string path, string password, out string message)
        {
            message = string.Empty;
            if (string.IsNullOrEmpty(path))
            {
                if (string.IsNullOrEmpty(password))
                {
                    return true;
                }
                message = "Please specify certificate path";
                return false;
            }
            try
            {
                // if password == null, X509Certificate2 constructor will try looking the cert for ''
                // but we can't be sure the provided cert has an empty password.
                if (!string.IsNullOrEmpty(password))
                {
                    // just testing we can open it at this point
                    _ = new X509Certificate2(path, password);
                }
                else
                {
                    // just testing we can open it at this point
                    _ = new X509Certificate2(path);
                }
                return true;
            }
            catch (Exception e)
            {
                // The runtime's exception text is added so the message box says why the file could
                // not be opened.
                message = "Failed to open certificate: " + e.Message;
            }
            return false;
        }

        /// <summary>
        /// The CA certificate does not need a private key, so the filter without one is used.
        /// </summary>
        private void btnBrowseRoot_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtMqttRoot, false);
        }

        /// <summary>
        /// The client certificate must carry a password-protected private key, so that filter is
        /// used.
        /// </summary>
        private void btnBrowseClient_Click(object sender, EventArgs e)
        {
            AskFileLocationFor(txtMqttClient, true);
        }
    }
}
