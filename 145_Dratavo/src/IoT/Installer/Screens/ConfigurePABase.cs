/*
 * A WinForms installer screen, used as a base class, that gathers where a PA connects to the MS
 * and LS and whether it joins a cluster, then records those choices in the shared
 * InstallerConfigs. When the form loads during an update it prefills fields, either from the MS
 * database or from the PA's app config JSON. RefreshInstance decides whether the cluster option is
 * shown, using a static flag shared by every instance and subclass. On Next, standalone choices
 * are written straight away. Clustered choices are written only after three ordered checks pass:
 * the MS connection, the PA permission and the LS address lookup. Subclasses supply the service
 * name, certificate subject, clusterability and customization.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Common.Json;
using Dratavo.IoT.Common.LocalSettings;
using Dratavo.IoT.Common.Logging;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.App;
using Dratavo.IoT.Installer.Common.Services;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Properties;
using Dratavo.IoT.Installer.TestResult;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ILogger = Serilog.ILogger;

namespace Dratavo.IoT.Installer.Screens
{
    public class ConfigurePABase : BaseInstallForm
    {
        /// <summary>
        /// One logger tagged with this base type, shared by every subclass instance.
        /// </summary>
        protected static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigurePABase));

        /// <summary>
        /// Null until the first RefreshInstance call, then holds the last computed visibility. It
        /// is static, so a change seen by any instance resets the radio buttons of the instance
        /// being refreshed.
        /// </summary>
        protected static bool? IsClusterFeatureVisible = null;

        /// <summary>
        /// Extends the inherited MS connection fields (Ip, Port, credentials) with the LS address
        /// typed by the user and the chosen mode.
        /// </summary>
        protected class UiUserInput : MsConnectionUserInput
        {
            public string LsIp, LsPort;

            public bool IsUseTenantId, InstallStandalonePa;
        }

        /// <summary>
        /// Only the LS lookup step fills LoggingServiceUri on success. Every other result leaves it
        /// null, so callers must read it only from a successful final step.
        /// </summary>
        private class ClusterNetworkTestResult : PortTestResult
        {
            public ClusterNetworkTestResult(bool success, string message) : base(success, message) { }

            public ClusterNetworkTestResult(bool success, string message, Uri loggingServiceUri)
                : base(success, message) => LoggingServiceUri = loggingServiceUri;

            public Uri LoggingServiceUri { get; set; }
        }

        private System.ComponentModel.IContainer components = null;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private Label label3;
        private TextBox txtLSport;
        private TextBox txtLSip;
        private Label label4;
        private Label label2;
        private TextBox txtMSport;
        private TextBox txtMSip;
        private Label label1;
        private Label label6;
        private Label label7;
        private Label label8;
        private Label label9;
        private Button btnTestAsStandalone;
        private RadioButton rbAsStandalone;
        private RadioButton rbAsCluster;
        private Label lblInstallPaAs;
        private TextBox txtPaName;
        private Label lblPaName;
        private Label labelTitle;
        private Label labelSubtitle;
        private FlowLayoutPanel flowLayoutPanelInstallPaAsRadioButtons;
        private Panel panelMs;
        private Panel panelLs;
        private Panel panelPaName;
        public FlowLayoutPanel flowLayoutPanelMain;
        private Panel panelMsWhenClustered;
        private Button btnTestAsCluster;
        private Label label13;
        private Label label14;
        private TextBox txtClientId;
        private Label label16;
        private TextBox txtClientSecret;
        private TextBox txtUserName;
        private Label label15;
        private TextBox txtUserPassword;

        /// <summary>
        /// Buttons are styled only after InitializeComponent has created them. Prefill is deferred
        /// to Load so it runs once the form is about to be shown.
        /// </summary>
        protected ConfigurePABase()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            Load += new EventHandler(PrepopulateInputsOnUpdateAsync);
        }

        /// <summary>
        /// These virtual getters have no setter in the base, so they return default values unless a
        /// subclass overrides them.
        /// </summary>
        protected virtual ServiceNamesEnum ServiceName { get; }

        protected virtual CertificateSubjectName CertificateSubjectName { get; }

        protected virtual bool IsClusterable { get; }

        protected virtual IComponentClusterizationCustomization ClusterizationCustomization { get; }

        /// <summary>
        /// Strips the literal prefix wherever it occurs, e.g. "SOTICONNECTPAXYZ" becomes "XYZ"; a
        /// name without it is returned unchanged.
        /// </summary>
        protected virtual string FriendlyPaName => ServiceName.ToString().Replace("SOTICONNECTPA", "");

        /// <summary>
        /// Seeds the fields from InstallerConfigs. When the MS is being installed in the same run,
        /// its address is prefilled too: Boss mode uses BossMsHostName, any other mode uses
        /// InstanceHostName, and the LS field gets ClusterHostName.
        /// </summary>
        protected void FirstTimeInitialize()
        {
            labelTitle.Text = string.Format(Resources.ConfigurePABase_Title, FriendlyPaName);

            labelSubtitle.Text = String.Format(Resources.ConfigurePABase_Subtitle, FriendlyPaName);

            txtMSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].ConfigInDbOverrides["ms_listenTo_pa_port"];
            txtLSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.LoggingService].ConfigInDbOverrides["ls_listen_port"];
            txtClientId.Text = InstallerConfigs.ClusterConfigMsApiClientId;
            txtClientSecret.Text = InstallerConfigs.ClusterConfigMsApiClientSecret;
            txtUserName.Text = InstallerConfigs.ClusterConfigMsApiUserName;
            txtUserPassword.Text = InstallerConfigs.ClusterConfigMsApiUserPassword;
            txtPaName.Text = InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"];

            if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install)
            {
                string detectedMsAddress = InstallerConfigs.SetupMethod == InstallMode.Boss
                    ? BossMsHostName
                    : InstallerConfigs.InstanceHostName;
                txtMSip.Text = detectedMsAddress;
                txtLSip.Text = InstallerConfigs.ClusterHostName;
            }
        }

        /// <summary>
        /// Being async void, this handler must not let exceptions escape, so every failure is
        /// logged as a warning. The finally block always restores the cursor. Outside update modes
        /// it returns before touching anything.
        /// </summary>
        protected async void PrepopulateInputsOnUpdateAsync(object sender, EventArgs eventArgs)
        {
            var inst = InstallerConfigs;
            if (inst.SetupMethod.IsUpdate() == false) return;

            try
            {
                Cursor = Cursors.WaitCursor;
                var paJsonSettingFile = Paths.GetPathForAppConfigJson(inst.ServiceConfigs[ServiceName].AppSettingsDestinationPath);

                // If the MS is also being installed in this run, only the PA name is looked up in
                // its database. Otherwise the MS and LS addresses come from the existing app
                // config.
                if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install)
                {
                    await TryPrefillPaNameFromMsDbAsync(paJsonSettingFile);
                }
                else
                {
                    PrefillFromAppConfig(paJsonSettingFile);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate PA inputs");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads componentId from the AppSettings section of the PA's JSON. It then takes the first
        /// item of the connection-string tuple and asks the MS database for the matching name,
        /// which overwrites the name field.
        /// </summary>
        private async Task TryPrefillPaNameFromMsDbAsync(string jsonPath)
        {
            var jsonObj = new JsonConfig(Log.Wrap());
            string InstanceId = jsonObj.ExtractSettingFromJsonFile(jsonPath, "componentId", "AppSettings");

            string msConnStr = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, "DratavoConnectManagementServer").Item1;

            var paNameFoundInMsDb = await SQLHelper.GetPaNameByComponentIdAsync(msConnStr, InstanceId);
            txtPaName.Text = paNameFoundInMsDb;
        }

        /// <summary>
        /// The MS and LS parts sit in separate try blocks, so a missing MS key still lets the LS
        /// address be prefilled. A blank path skips both.
        /// </summary>
        protected virtual void PrefillFromAppConfig(string jsonPath)
        {
            if (string.IsNullOrWhiteSpace(jsonPath))
            {
                return;
            }

            try
            {
                var jsonObj = new JsonConfig(Log.Wrap());
                var msSettings = jsonObj.ExtractSettingJsonNode(
                    jsonPath,
                    new List<string> { "pa_connectTo_ms_ip", "pa_connectTo_ms_port" },
                    "AppSettings");

                txtMSip.Text = TakeFirstFromCommaSeparated(msSettings["pa_connectTo_ms_ip"].GetValue<string>());
                txtMSport.Text = TakeFirstFromCommaSeparated(msSettings["pa_connectTo_ms_port"].GetValue<string>());
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate MS address in PA inputs");
            }

            try
            {
                var lsUri = new Uri(CustomAppConfigurator.GetLoggingServiceBaseAddress(jsonPath));
                txtLSip.Text = lsUri.Host;
                txtLSport.Text = lsUri.Port.ToString();
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate LS address in PA inputs");
            }
        }

        /// <summary>
        /// Static, so callers pass the instance to refresh. The cluster choice is shown only for a
        /// clusterable PA when installing fresh without the MS, or in Boss mode. For example, any
        /// update mode gives false, and Install with the MS selected gives false.
        /// </summary>
        protected static void RefreshInstance(ConfigurePABase instance)
        {
            var isMsCurrentlyInstalling = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer].Install;

            var isItClusterableAndMsCurrentlyNotInstalling =
                instance.IsClusterable &&                              //PA is clusterable
                (
                    (!isMsCurrentlyInstalling
                    && InstallerConfigs.SetupMethod == InstallMode.Install)  //we are installing new PA and not MS
                    || InstallerConfigs.SetupMethod == InstallMode.Boss      //we are installing this PA and MS via the boss installer
                );

            bool newIsClusterFeatureVisible = isItClusterableAndMsCurrentlyNotInstalling;

            // On the first call the flag is null, so the designer default (standalone checked) is
            // kept. Later, a flip such as true to false forces standalone, so a hidden cluster
            // choice cannot stay selected.
            if (IsClusterFeatureVisible.HasValue && IsClusterFeatureVisible != newIsClusterFeatureVisible)
            {
                instance.rbAsStandalone.Checked = true;
            }
            IsClusterFeatureVisible = newIsClusterFeatureVisible;

            instance.lblInstallPaAs.Visible = isItClusterableAndMsCurrentlyNotInstalling;
            instance.flowLayoutPanelInstallPaAsRadioButtons.Visible = isItClusterableAndMsCurrentlyNotInstalling;

            // Called last so the panels match both the new flag and the possibly reset radio
            // button.
            instance.UpdateUiItemsVisibility(instance.rbAsStandalone.Checked);
        }

        /// <summary>
        /// Each step runs only if the previous one succeeded, so the result is either the first
        /// failure or the LS step's success carrying the URI. ConfigureAwait(false) means
        /// continuations may leave the UI thread, so no controls are touched here.
        /// </summary>
        private async Task<ClusterNetworkTestResult> ValidateAndSaveClusterizedModeChoicesAsync(UiUserInput userInput)
        {
            var connectionCheckResult = await CheckMsConnectionAsync(userInput).ConfigureAwait(false);

            if (connectionCheckResult.Success)
            {
                connectionCheckResult = await CheckUserPermissionForPaClusteringAsync().ConfigureAwait(false);
            }
            if (connectionCheckResult.Success)
            {
                connectionCheckResult = await GetLoggingServiceAddressAsync().ConfigureAwait(false);
            }
            return connectionCheckResult;
        }

        /// <summary>
        /// Wraps the synchronous InitializeMsConnection result. The detailed error goes to the log,
        /// while the user sees only a generic authorization failure message.
        /// </summary>
        private async Task<ClusterNetworkTestResult> CheckMsConnectionAsync(UiUserInput userInput)
        {
            var clusterizationOperationResult = InitializeMsConnection(userInput);

            if (!clusterizationOperationResult.IsSuccess)
            {
                Log.Error("ClusterizationService initialization failed: {InitResultErrorMessage}", clusterizationOperationResult.ErrorMessage ?? "");
                return new ClusterNetworkTestResult(false, Resources.Common_ConnectAuthorizationFail);
            }
            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess);
        }

        /// <summary>
        /// In both callers this runs only after the MS connection step has succeeded. A failed
        /// lookup is reported to the user as a missing permission.
        /// </summary>
        private async Task<ClusterNetworkTestResult> CheckUserPermissionForPaClusteringAsync()
        {
            var getProtocolAdapterInfoResult = await ClusterizationService.GetProtocolAdapterForClusterizationAsync(ClusterizationCustomization)
                .ConfigureAwait(false);

            if (!getProtocolAdapterInfoResult.IsSuccess)
            {
                Log.Error("ClusterizationService failed to get PA: {ResultErrorMessage}", getProtocolAdapterInfoResult.ErrorMessage ?? "");
                return new ClusterNetworkTestResult(false, Resources.Common_MissingProtocolAdapterPermission);
            }
            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess);
        }

        /// <summary>
        /// A null URI counts as failure. On success the URI travels in the result so
        /// SaveClusterizedModeChoices can use it.
        /// </summary>
        private async Task<ClusterNetworkTestResult> GetLoggingServiceAddressAsync()
        {
            var loggingServiceUri = await ClusterizationService.GetLoggingServiceUriAsync().ConfigureAwait(false);
            if (loggingServiceUri == null)
            {
                Log.Error("ClusterizationService failed to get LS address from MS");
                return new ClusterNetworkTestResult(false, Resources.Common_FailedToRetrieveLsAddress);
            }

            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess, loggingServiceUri);
        }

        /// <summary>
        /// Writes the MS address, the LS host and port reported by the MS, and the API credentials
        /// into the shared config, and marks the PA as a cluster member. loggingServiceUri must be
        /// non-null; BtnNext_Click calls this only after a successful check chain.
        /// </summary>
        protected virtual void SaveClusterizedModeChoices(UiUserInput userInput, Uri loggingServiceUri)
        {
            InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["pa_connectTo_ms_ip"] = userInput.Ip;
            InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["pa_connectTo_ms_port"] = userInput.Port;

            InstallerConfigs.ServiceConfigs[ServiceName].LogServiceIp = loggingServiceUri.Host;
            InstallerConfigs.ServiceConfigs[ServiceName].LogServicePort = loggingServiceUri.Port.ToString();
            InstallerConfigs.ClusterConfigMsApiClientId = userInput.ClientId;
            InstallerConfigs.ClusterConfigMsApiClientSecret = userInput.ClientSecret;
            InstallerConfigs.ClusterConfigMsApiUserName = userInput.UserName;
            InstallerConfigs.ClusterConfigMsApiUserPassword = userInput.UserPass;

            InstallerConfigs.ServiceConfigs[ServiceName].InstallAsPartOfCluster = true;
        }

        /// <summary>
        /// Copies the typed LS address as-is and clears the cluster flag. The base always returns
        /// true; a subclass override can return false to keep the user on this screen.
        /// </summary>
        protected virtual bool ValidateAndSaveStandaloneModeChoices(UiUserInput userInput)
        {
            InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["pa_connectTo_ms_ip"] = userInput.Ip;
            InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["pa_connectTo_ms_port"] = userInput.Port;

            InstallerConfigs.ServiceConfigs[ServiceName].LogServiceIp = userInput.LsIp;
            InstallerConfigs.ServiceConfigs[ServiceName].LogServicePort = userInput.LsPort;
            InstallerConfigs.ServiceConfigs[ServiceName].InstallAsPartOfCluster = false;

            return true;
        }

        /// <summary>
        /// Standalone test: only the port and certificate check against the MS text boxes, with its
        /// message shown.
        /// </summary>
        private async void BtnTest_Click(object sender, EventArgs e)
        {
            PortTestResult testResult = await MakeNetworkPortTest();
            MessageBox.Show(this, testResult.Message);
        }

        /// <summary>
        /// Runs the port test first, then the same three checks Next uses, stopping at the first
        /// failure. Nothing is saved; only the final message is shown.
        /// </summary>
        private async void BtnTestAsCluster_Click(object sender, EventArgs e)
        {
            PortTestResult testResult = await MakeNetworkPortTest();
            if (testResult.Success)
            {
                var userInput = GetUserInput();
                testResult = ThreadSafeGUI.RunSync(() =>
                {
                    return CheckMsConnectionAsync(userInput);
                });
            }
            if (testResult.Success)
            {
                testResult = ThreadSafeGUI.RunSync(CheckUserPermissionForPaClusteringAsync);
            }
            if (testResult.Success)
            {
                testResult = ThreadSafeGUI.RunSync(GetLoggingServiceAddressAsync);
            }
            MessageBox.Show(this, testResult.Message);
        }

        private void BtnViewLog_Click(object sender, EventArgs e) => ViewLog();

        private void BtnBack_Click(object sender, EventArgs e) => Navigation.Back(this);

        /// <summary>
        /// The MS address is required in both modes. The LS address is required only in standalone
        /// mode, because clustered mode obtains it from the MS.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            var userInput = GetUserInput();

            if (!NotBlank(userInput.Ip, userInput.Port))
            {
                MessageBox.Show(this, Resources.Common_MsConnectionInfoRequired);
                return;
            }

            if (!NotBlank(userInput.LsIp, userInput.LsPort) && rbAsStandalone.Checked)
            {
                MessageBox.Show(this, Resources.Common_LsConnectionInfoRequired);
                return;
            }

            bool success = false;

            if (rbAsStandalone.Checked)
            {
                success = ValidateAndSaveStandaloneModeChoices(userInput);
            }
            else
            {
                var result = ThreadSafeGUI.RunSync(() => ValidateAndSaveClusterizedModeChoicesAsync(userInput));
                success = result.Success;

                if (success)
                {
                    SaveClusterizedModeChoices(userInput, result.LoggingServiceUri);
                }
                else
                {
                    MessageBox.Show(this, result.Message, result.Success ? Resources.Common_ConnectSuccess : Resources.Common_ConnectFailed);
                }
            }

            // The PA name is stored, even if empty, only once the mode-specific save succeeded,
            // and then the wizard advances.
            if (success)
            {
                InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"] = txtPaName.Text;
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits the whole application only if MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// These handlers let the user drag the form, which has no border (FormBorderStyle.None).
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) => MouseDownDrag(sender, e);

        private void OnMouseMove(object sender, MouseEventArgs e) => MouseMoveDrag(sender, e);

        private void OnMouseUp(object sender, MouseEventArgs e) => MouseUpDrag(sender, e);

        /// <summary>
        /// Only rbAsStandalone is wired. Checking rbAsCluster unchecks it in the same radio group,
        /// which raises this event as well.
        /// </summary>
        private void OnClusterRoleCheckedChanged(object sender, EventArgs e) => UpdateUiItemsVisibility(rbAsStandalone.Checked);

        /// <summary>
        /// The cluster layout applies only when the flag is exactly true; null or false falls
        /// through. In that case the LS panel always shows, the cluster items are hidden, and the
        /// standalone test is offered only when the MS is not being installed.
        /// </summary>
        protected virtual void UpdateUiItemsVisibility(bool isStandaloneInstallationMode)
        {
            if (IsClusterFeatureVisible == true)
            {
                panelMsWhenClustered.Visible = !isStandaloneInstallationMode;
                btnTestAsStandalone.Visible = isStandaloneInstallationMode;
                btnTestAsCluster.Visible = !isStandaloneInstallationMode;
                panelLs.Visible = isStandaloneInstallationMode;

                return;
            }

            panelLs.Visible = true;

            panelMsWhenClustered.Visible = false;
            btnTestAsCluster.Visible = false;

            var msServiceConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.ManagementServer];

            btnTestAsStandalone.Visible = !msServiceConfig.Install;
        }

        /// <summary>
        /// Takes a snapshot of the text boxes at call time. IsUseTenantId is not set, so it stays
        /// false.
        /// </summary>
        private UiUserInput GetUserInput() => new()
        {
            Ip = txtMSip.Text,
            Port = txtMSport.Text,
            LsIp = txtLSip.Text,
            LsPort = txtLSport.Text,

            UserName = txtUserName.Text,
            UserPass = txtUserPassword.Text,

            ClientId = txtClientId.Text,
            ClientSecret = txtClientSecret.Text,
            InstallStandalonePa = rbAsStandalone.Checked
        };

        /// <summary>
        /// Reads the MS text boxes directly rather than a snapshot, so it tests whatever is typed
        /// at that moment.
        /// </summary>
        private async Task<PortTestResult> MakeNetworkPortTest() => await PortTestResult.TestConnection(txtMSip.Text, txtMSport.Text, CertificateSubjectName);

        /// <summary>
        /// Examples: "a,b" gives "a", ",,b" gives "b", and "," gives an empty string. Null, empty,
        /// or comma-free input is returned unchanged.
        /// </summary>
        private static string TakeFirstFromCommaSeparated(string input)
        {
            if (string.IsNullOrEmpty(input) || !input.Contains(','))
            {
                return input;
            }

            return input.Split(',', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, with sizes, positions and texts taken from the resource file.
        /// rbAsStandalone starts checked, and both secret boxes mask input. Panels are added to the
        /// main flow layout in display order, so hiding one closes its gap.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePABase));
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLSport = new System.Windows.Forms.TextBox();
            this.txtLSip = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtMSport = new System.Windows.Forms.TextBox();
            this.txtMSip = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.btnTestAsStandalone = new System.Windows.Forms.Button();
            this.rbAsStandalone = new System.Windows.Forms.RadioButton();
            this.rbAsCluster = new System.Windows.Forms.RadioButton();
            this.lblInstallPaAs = new System.Windows.Forms.Label();
            this.txtPaName = new System.Windows.Forms.TextBox();
            this.lblPaName = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelSubtitle = new System.Windows.Forms.Label();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelInstallPaAsRadioButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.panelMs = new System.Windows.Forms.Panel();
            this.panelMsWhenClustered = new System.Windows.Forms.Panel();
            this.btnTestAsCluster = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.txtClientId = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.txtClientSecret = new System.Windows.Forms.TextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtUserPassword = new System.Windows.Forms.TextBox();
            this.panelLs = new System.Windows.Forms.Panel();
            this.panelPaName = new System.Windows.Forms.Panel();
            this.flowLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelInstallPaAsRadioButtons.SuspendLayout();
            this.panelMs.SuspendLayout();
            this.panelMsWhenClustered.SuspendLayout();
            this.panelLs.SuspendLayout();
            this.panelPaName.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = System.Drawing.Color.White;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new System.EventHandler(this.BtnViewLog_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // txtLSport
            // 
            resources.ApplyResources(this.txtLSport, "txtLSport");
            this.txtLSport.Name = "txtLSport";
            // 
            // txtLSip
            // 
            resources.ApplyResources(this.txtLSip, "txtLSip");
            this.txtLSip.Name = "txtLSip";
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label4.Name = "label4";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label2.Name = "label2";
            // 
            // txtMSport
            // 
            resources.ApplyResources(this.txtMSport, "txtMSport");
            this.txtMSport.Name = "txtMSport";
            // 
            // txtMSip
            // 
            resources.ApplyResources(this.txtMSip, "txtMSip");
            this.txtMSip.Name = "txtMSip";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label1.Name = "label1";
            // 
            // label6
            // 
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label6.Name = "label6";
            // 
            // label7
            // 
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label7.Name = "label7";
            // 
            // label8
            // 
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label9.Name = "label9";
            // 
            // btnTestAsStandalone
            // 
            this.btnTestAsStandalone.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnTestAsStandalone, "btnTestAsStandalone");
            this.btnTestAsStandalone.FlatAppearance.BorderSize = 0;
            this.btnTestAsStandalone.ForeColor = System.Drawing.Color.White;
            this.btnTestAsStandalone.Name = "btnTestAsStandalone";
            this.btnTestAsStandalone.UseVisualStyleBackColor = false;
            this.btnTestAsStandalone.Click += new System.EventHandler(this.BtnTest_Click);
            // 
            // rbAsStandalone
            // 
            resources.ApplyResources(this.rbAsStandalone, "rbAsStandalone");
            this.rbAsStandalone.Checked = true;
            this.rbAsStandalone.Name = "rbAsStandalone";
            this.rbAsStandalone.TabStop = true;
            this.rbAsStandalone.UseVisualStyleBackColor = true;
            this.rbAsStandalone.CheckedChanged += new System.EventHandler(this.OnClusterRoleCheckedChanged);
            // 
            // rbAsCluster
            // 
            resources.ApplyResources(this.rbAsCluster, "rbAsCluster");
            this.rbAsCluster.Name = "rbAsCluster";
            this.rbAsCluster.UseVisualStyleBackColor = true;
            // 
            // lblInstallPaAs
            // 
            resources.ApplyResources(this.lblInstallPaAs, "lblInstallPaAs");
            this.lblInstallPaAs.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblInstallPaAs.Name = "lblInstallPaAs";
            // 
            // txtPaName
            // 
            resources.ApplyResources(this.txtPaName, "txtPaName");
            this.txtPaName.Name = "txtPaName";
            // 
            // lblPaName
            // 
            resources.ApplyResources(this.lblPaName, "lblPaName");
            this.lblPaName.Name = "lblPaName";
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.labelTitle.Name = "labelTitle";
            // 
            // labelSubtitle
            // 
            resources.ApplyResources(this.labelSubtitle, "labelSubtitle");
            this.labelSubtitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.labelSubtitle.Name = "labelSubtitle";
            // 
            // flowLayoutPanelMain
            // 
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Controls.Add(this.lblInstallPaAs);
            this.flowLayoutPanelMain.Controls.Add(this.flowLayoutPanelInstallPaAsRadioButtons);
            this.flowLayoutPanelMain.Controls.Add(this.panelMs);
            this.flowLayoutPanelMain.Controls.Add(this.panelMsWhenClustered);
            this.flowLayoutPanelMain.Controls.Add(this.panelLs);
            this.flowLayoutPanelMain.Controls.Add(this.panelPaName);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            // 
            // flowLayoutPanelInstallPaAsRadioButtons
            // 
            this.flowLayoutPanelInstallPaAsRadioButtons.Controls.Add(this.rbAsStandalone);
            this.flowLayoutPanelInstallPaAsRadioButtons.Controls.Add(this.rbAsCluster);
            resources.ApplyResources(this.flowLayoutPanelInstallPaAsRadioButtons, "flowLayoutPanelInstallPaAsRadioButtons");
            this.flowLayoutPanelInstallPaAsRadioButtons.Name = "flowLayoutPanelInstallPaAsRadioButtons";
            // 
            // panelMs
            // 
            this.panelMs.Controls.Add(this.txtMSport);
            this.panelMs.Controls.Add(this.label1);
            this.panelMs.Controls.Add(this.txtMSip);
            this.panelMs.Controls.Add(this.label2);
            this.panelMs.Controls.Add(this.label6);
            this.panelMs.Controls.Add(this.label7);
            this.panelMs.Controls.Add(this.btnTestAsStandalone);
            resources.ApplyResources(this.panelMs, "panelMs");
            this.panelMs.Name = "panelMs";
            // 
            // panelMsWhenClustered
            // 
            this.panelMsWhenClustered.Controls.Add(this.btnTestAsCluster);
            this.panelMsWhenClustered.Controls.Add(this.label13);
            this.panelMsWhenClustered.Controls.Add(this.label14);
            this.panelMsWhenClustered.Controls.Add(this.txtClientId);
            this.panelMsWhenClustered.Controls.Add(this.label16);
            this.panelMsWhenClustered.Controls.Add(this.txtClientSecret);
            this.panelMsWhenClustered.Controls.Add(this.txtUserName);
            this.panelMsWhenClustered.Controls.Add(this.label15);
            this.panelMsWhenClustered.Controls.Add(this.txtUserPassword);
            resources.ApplyResources(this.panelMsWhenClustered, "panelMsWhenClustered");
            this.panelMsWhenClustered.Name = "panelMsWhenClustered";
            // 
            // btnTestAsCluster
            // 
            this.btnTestAsCluster.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnTestAsCluster, "btnTestAsCluster");
            this.btnTestAsCluster.FlatAppearance.BorderSize = 0;
            this.btnTestAsCluster.ForeColor = System.Drawing.Color.White;
            this.btnTestAsCluster.Name = "btnTestAsCluster";
            this.btnTestAsCluster.UseVisualStyleBackColor = false;
            this.btnTestAsCluster.Click += new System.EventHandler(this.BtnTestAsCluster_Click);
            // 
            // label13
            // 
            resources.ApplyResources(this.label13, "label13");
            this.label13.BackColor = System.Drawing.Color.White;
            this.label13.Name = "label13";
            // 
            // label14
            // 
            resources.ApplyResources(this.label14, "label14");
            this.label14.BackColor = System.Drawing.Color.White;
            this.label14.Name = "label14";
            // 
            // txtClientId
            // 
            resources.ApplyResources(this.txtClientId, "txtClientId");
            this.txtClientId.Name = "txtClientId";
            // 
            // label16
            // 
            resources.ApplyResources(this.label16, "label16");
            this.label16.BackColor = System.Drawing.Color.White;
            this.label16.Name = "label16";
            // 
            // txtClientSecret
            // 
            resources.ApplyResources(this.txtClientSecret, "txtClientSecret");
            this.txtClientSecret.Name = "txtClientSecret";
            this.txtClientSecret.UseSystemPasswordChar = true;
            // 
            // txtUserName
            // 
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            // 
            // label15
            // 
            resources.ApplyResources(this.label15, "label15");
            this.label15.BackColor = System.Drawing.Color.White;
            this.label15.Name = "label15";
            // 
            // txtUserPassword
            // 
            resources.ApplyResources(this.txtUserPassword, "txtUserPassword");
            this.txtUserPassword.Name = "txtUserPassword";
            this.txtUserPassword.UseSystemPasswordChar = true;
            // 
            // panelLs
            // 
            this.panelLs.Controls.Add(this.label4);
            this.panelLs.Controls.Add(this.txtLSip);
            this.panelLs.Controls.Add(this.txtLSport);
            this.panelLs.Controls.Add(this.label3);
            this.panelLs.Controls.Add(this.label9);
            this.panelLs.Controls.Add(this.label8);
            resources.ApplyResources(this.panelLs, "panelLs");
            this.panelLs.Name = "panelLs";
            // 
            // panelPaName
            // 
            this.panelPaName.Controls.Add(this.lblPaName);
            this.panelPaName.Controls.Add(this.txtPaName);
            resources.ApplyResources(this.panelPaName, "panelPaName");
            this.panelPaName.Name = "panelPaName";
            // 
            // ConfigurePABase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.flowLayoutPanelMain);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelSubtitle);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigurePABase";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelInstallPaAsRadioButtons.ResumeLayout(false);
            this.flowLayoutPanelInstallPaAsRadioButtons.PerformLayout();
            this.panelMs.ResumeLayout(false);
            this.panelMs.PerformLayout();
            this.panelMsWhenClustered.ResumeLayout(false);
            this.panelMsWhenClustered.PerformLayout();
            this.panelLs.ResumeLayout(false);
            this.panelLs.PerformLayout();
            this.panelPaName.ResumeLayout(false);
            this.panelPaName.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
