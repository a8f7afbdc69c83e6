/*
 * Provides a base wizard screen where the user enters how a component reaches an MS and an LS,
 * picks standalone or cluster mode when that choice is offered, and saves the result into the
 * shared InstallerConfigs before moving to the next screen. On Load during an update, inputs are
 * prefilled either with the PA name from the MS database or with addresses from the component's
 * app config JSON. RefreshInstance decides whether the mode choice is shown, and
 * UpdateUiItemsVisibility then switches panels and test buttons to match. Next checks required
 * fields; standalone mode saves straight from the text boxes, while cluster mode first runs MS
 * connection, permission and LS-address checks in order, stopping at the first failure. Subclasses
 * supply ServiceName, CertificateSubjectName and the clustering hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows.Forms;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Properties;
using Dratavo.Connect.Installer.TestResult;
using ThreadSafeGUI = Dratavo.Connect.Installer.ThreadSafeGUI;

namespace Dratavo.Connect.Installer.Screens
{
    public partial class ConfigurePABase : BaseInstallForm
    {
        /// <summary>
        /// Hides the base logger with one whose source context is this type, so entries from every
        /// subclass are tagged ConfigurePABase.
        /// </summary>
        protected static new readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigurePABase));

        /// <summary>
        /// Snapshot of the screen's inputs built by GetUserInput; adds the LS address and the
        /// chosen mode to the MS connection fields of the base type.
        /// </summary>
        protected class UiUserInput : MsConnectionUserInput
        {
            public string LsIp;
            public string LsPort;
            public bool IsUseTenantId = false;
            public bool InstallStandalonePa;
        }

        /// <summary>
        /// Static, so it is shared by every instance of every subclass; null until the first
        /// RefreshInstance, then it holds the last computed visibility of the mode choice and picks
        /// the branch in UpdateUiItemsVisibility.
        /// </summary>
        protected static bool? IsClusterFeatureVisible = null;

        protected virtual ServiceNamesEnum ServiceName { get; }
        /// <summary>
        /// Strips the literal from the enum name, so an enum value named SOTICONNECTPA plus a
        /// suffix is shown as just that suffix in the title and subtitle.
        /// </summary>
        protected virtual string FriendlyPaName => ServiceName.ToString()!.Replace("SOTICONNECTPA", "");

        protected virtual CertificateSubjectName CertificateSubjectName { get; }
        /// <summary>
        /// The default of false keeps the standalone/cluster choice hidden; only subclasses that
        /// override it can offer cluster mode.
        /// </summary>
        protected virtual bool IsClusterable => false;
        protected virtual IComponentClusterizationCustomization ClusterizationCustomization => null;

        protected ConfigurePABase()
        {
            InitializeComponent();

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            // Prefill is hooked to Load rather than run here, so it happens when the form is shown
            // and after the subclass's virtual members are usable.
            Load += PrepopulateInputsOnUpdateAsync;
        }

        /// <summary>
        /// Sets the title texts and default field values from InstallerConfigs. When the MS is
        /// installed in the same run, the MS host is the boss MS host for a failover install and
        /// this instance's host otherwise, and the LS host is the cluster host.
        /// </summary>
        protected void FirstTimeInitialize()
        {
            labelTitle.Text = string.Format(Resources.ConfigurePABase_Title, FriendlyPaName);
            labelSubtitle.Text = string.Format(Resources.ConfigurePABase_Subtitle, FriendlyPaName);

            txtMSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].ConfigInDbOverrides["ms_listenTo_pa_port"];
            txtLSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigInDbOverrides["ls_listen_port"];
            txtClientId.Text = InstallerConfigs.ClusterConfigMsApiClientId;
            txtClientSecret.Text = InstallerConfigs.ClusterConfigMsApiClientSecret;
            txtUserName.Text = InstallerConfigs.ClusterConfigMsApiUserName;
            txtUserPassword.Text = InstallerConfigs.ClusterConfigMsApiUserPassword;
            txtPaName.Text = InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"];
            if(InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                txtMSip.Text = InstallerConfigs.SetupMethod == InstallMode.FailoverInstall ? BossMsHostName : InstallerConfigs.InstanceHostName;
                txtLSip.Text = InstallerConfigs.ClusterHostName;
            }
        }

        /// <summary>
        /// An async void event handler: it does nothing unless the setup method is an update, and
        /// any exception is logged as a warning instead of escaping to the UI thread. The wait
        /// cursor is restored in finally on every path, including the early return.
        /// </summary>
        protected async void PrepopulateInputsOnUpdateAsync(object sender, EventArgs eventArgs)
        {
            var config = InstallerConfigs;
            if (!config.SetupMethod.IsUpdate())
            {
                return;
            }

            try
            {
                Cursor = Cursors.WaitCursor;
                var jsonPath = Dratavo.Connect.Common.LocalSettings.Paths.GetPathForAppConfigJson(config.ServiceConfigs[ServiceName].AppSettingsDestinationPath);
                // When the MS is being installed too, only the PA name is prefilled from the MS
                // database and the app config addresses are not read.
                if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
                {
                    await TryPrefillPaNameFromMsDbAsync(jsonPath);
                    return;
                }

                PrefillFromAppConfig(jsonPath);
            }
            catch(Exception exception)
            {
                Log.Warning(exception, "Could not pre-populate PA inputs");
            }
            finally
            {
                Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Reads this component's componentId from the AppSettings section of the JSON file, then
        /// looks up its PA name in the MS database using the first item of the configured
        /// connection string tuple.
        /// </summary>
        private async Task TryPrefillPaNameFromMsDbAsync(string jsonPath)
        {
            var logServiceJson = new JsonConfig(Log.Wrap());
            string paCompId = logServiceJson.ExtractSettingFromJsonFile(jsonPath, "componentId", "AppSettings");
            var connectionString = InstallerExtras.GetConnectionStringFromConfig(InstallerConfigs, "DratavoConnectManagementServer");
            string paName = await SQLHelper.GetPaNameByComponentIdAsync(connectionString.Item1, paCompId);
            txtPaName.Text = paName;
        }

        /// <summary>
        /// Uses two separate try blocks so a failure reading the MS keys still lets the LS address
        /// be prefilled, and the reverse; a blank path skips both.
        /// </summary>
        protected virtual void PrefillFromAppConfig(string jsonPath)
        {
            if (string.IsNullOrWhiteSpace(jsonPath)) return;

            try
            {
                var jsonConfig = new JsonConfig(Log.Wrap());
                var keys = new List<string>
                {
                    "pa_connectTo_ms_ip",
                    "pa_connectTo_ms_port"
                };

                var settings = jsonConfig.ExtractSettingJsonNode(jsonPath, keys, "AppSettings");

                // Stored values may be comma-separated lists, and only the first entry is shown;
                // for example "hostA,hostB" becomes "hostA".
                txtMSip.Text = TakeFirstFromCommaSeparated(settings["pa_connectTo_ms_ip"].GetValue<string>());
                txtMSport.Text = TakeFirstFromCommaSeparated(settings["pa_connectTo_ms_port"].GetValue<string>());
            }
            catch(Exception exception)
            {
                Log.Warning(exception, "Could not pre-populate MS address in PA inputs");
            }

            try
            {
                // Uri.Port falls back to the scheme's default when the address has no explicit
                // port, so an https address without one fills in 443.
                var logServicebaseAddress = new Uri(CustomAppConfigurator.GetLoggingServiceBaseAddress(jsonPath));
                txtLSip.Text = logServicebaseAddress.Host;
                txtLSport.Text = logServicebaseAddress.Port.ToString();
            }
            catch(Exception exception)
            {
                Log.Warning(exception, "Could not pre-populate LS address in PA inputs");
            }
        }

        /// <summary>
        /// The choice is shown when the component is clusterable and either the setup is a plain
        /// Install with the MS not being installed, or it is a FailoverInstall; because &amp;&amp;
        /// binds tighter than ||, FailoverInstall alone is enough. For example, Install with the MS
        /// also installing gives false.
        /// </summary>
        protected static void RefreshInstance(ConfigurePABase instance)
        {
            var msIsInstalling = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
            var isClusterChoiceVisible = instance.IsClusterable
                                         && (!msIsInstalling
                                             && InstallerConfigs.SetupMethod == InstallMode.Install
                                             || InstallerConfigs.SetupMethod == InstallMode.FailoverInstall);

            // If visibility changed since the last refresh, standalone is reselected so a cluster
            // selection cannot stay in effect while the choice is hidden.
            if (IsClusterFeatureVisible != null && isClusterChoiceVisible != IsClusterFeatureVisible)
            {
                instance.rbAsStandalone.Checked = true;
            }
            IsClusterFeatureVisible = isClusterChoiceVisible;

            instance.lblInstallPaAs.Visible = isClusterChoiceVisible;
            instance.flowLayoutPanelInstallPaAsRadioButtons.Visible = isClusterChoiceVisible;
            instance.UpdateUiItemsVisibility(instance.rbAsStandalone.Checked);
        }

        /// <summary>
        /// Runs the three checks in order, each only when the previous one succeeded; the result
        /// carries the first failure's message or, on success, the LS URI from the last step.
        /// </summary>
        private async Task<ClusterNetworkTestResult> ValidateAndSaveClusterizedModeChoicesAsync(UiUserInput userInput)
        {
            var portMsTestResult = CheckMsConnection(userInput);
            if(portMsTestResult.Success)
            {
                portMsTestResult = await CheckUserPermissionForPaClusteringAsync().ConfigureAwait(false);
            }

            if(portMsTestResult.Success)
            {
                portMsTestResult = await GetLoggingServiceAddressAsync().ConfigureAwait(false);
            }

            return portMsTestResult;
        }

        /// <summary>
        /// Initialises the MS connection with the imported root certificate and the user's input;
        /// the detailed error only goes to the log, and the user sees a generic authorization
        /// failure.
        /// </summary>
        private ClusterNetworkTestResult CheckMsConnection(UiUserInput userInput)
        {
            var config = InstallerConfigs;
            var initResult = InitializeMsConnection(config.ImportedRootCertificatePfx, userInput);
            if(!initResult.IsSuccess)
            {
                Log.Error("ClusterizationService initialization failed: {InitResultErrorMessage}", initResult.ErrorMessage ?? "");
                return new ClusterNetworkTestResult(false, Resources.Common_ConnectAuthorizationFail);
            }

            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess);
        }

        /// <summary>
        /// Any failure to fetch the protocol adapter for clustering is reported to the user as a
        /// missing permission.
        /// </summary>
        private async Task<ClusterNetworkTestResult> CheckUserPermissionForPaClusteringAsync()
        {
            var getProtocolAdaptersResult = await ClusterizationService.Value
                .GetProtocolAdapterForClusterizationAsync(ClusterizationCustomization).ConfigureAwait(false);
            if(!getProtocolAdaptersResult.IsSuccess)
            {
                Log.Error("ClusterizationService failed to get PA: {ResultErrorMessage}", getProtocolAdaptersResult.ErrorMessage ?? "");
                return new ClusterNetworkTestResult(false, Resources.Common_MissingProtocolAdapterPermission);
            }

            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess);
        }

        /// <summary>
        /// A null address from the MS counts as failure; only the success result carries the URI.
        /// </summary>
        private async Task<ClusterNetworkTestResult> GetLoggingServiceAddressAsync()
        {
            var address = await ClusterizationService.Value.GetLoggingServiceUriAsync().ConfigureAwait(false);
            if(address == null)
            {
                Log.Error("ClusterizationService failed to get LS address from MS");
                return new ClusterNetworkTestResult(false, Resources.Common_FailedToRetrieveLsAddress);
            }

            return new ClusterNetworkTestResult(true, Resources.Common_ConnectSuccess, address);
        }

        /// <summary>
        /// Takes the MS address from the user's input but the LS address from the URI returned by
        /// the MS, not from the LS text boxes, and stores the cluster API credentials before
        /// marking the service as part of a cluster.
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
        /// Saves the LS address typed by the user and clears the cluster flag; this base version
        /// always returns true, while overrides can return false to keep the user on the screen.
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
        /// Shows the message of a port test against the typed MS address and port, checked against
        /// this screen's CertificateSubjectName.
        /// </summary>
        private async void BtnTest_Click(object sender, EventArgs e)
        {
            var result = await MakeNetworkPortTest();
            MessageBox.Show(this, result.Message);
        }

        /// <summary>
        /// Repeats the cluster-mode checks used by Next, preceded by the port test; each later
        /// async step is run synchronously through RunSync and only when the previous step passed.
        /// </summary>
        private async void BtnTestAsCluster_Click(object sender, EventArgs e)
        {
            var result = await MakeNetworkPortTest();
            if(result.Success)
            {
                var inputs = GetUserInput();
                result = CheckMsConnection(inputs);
            }

            if(result.Success)
            {
                result = ThreadSafeGUI.RunSync(CheckUserPermissionForPaClusteringAsync);
            }

            if(result.Success)
            {
                result = ThreadSafeGUI.RunSync(GetLoggingServiceAddressAsync);
            }
            MessageBox.Show(this, result.Message);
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
        /// The MS address is always required; the LS address only in standalone mode, since cluster
        /// mode gets it from the MS.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            UiUserInput userInput = GetUserInput();
            if(!NotBlank(userInput.Ip, userInput.Port))
            {
                MessageBox.Show(this, Resources.Common_MsConnectionInfoRequired);
                return;
            }

            if(!NotBlank(userInput.LsIp, userInput.LsPort) && rbAsStandalone.Checked)
            {
                MessageBox.Show(this, Resources.Common_LsConnectionInfoRequired);
                return;
            }

            bool success = false;
            if(rbAsStandalone.Checked)
            {
                success = ValidateAndSaveStandaloneModeChoices(userInput);
            }
            else
            {
                // Runs the async validation chain synchronously, so the saves and navigation below
                // happen only after every check has finished.
                var validateClusterChoicesResult = ThreadSafeGUI.RunSync(() => ValidateAndSaveClusterizedModeChoicesAsync(userInput));
                success = validateClusterChoicesResult.Success;
                if(success)
                {
                    SaveClusterizedModeChoices(userInput, validateClusterChoicesResult.LoggingServiceUri);
                }
                else
                {
                    MessageBox.Show(this, validateClusterChoicesResult.Message, validateClusterChoicesResult.Success ? Resources.Common_ConnectSuccess : Resources.Common_ConnectFailed);
                }
            }

            if(success)
            {
                // The PA name is saved in both modes, and only after the mode-specific save
                // succeeded.
                InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"] = txtPaName.Text;
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits the application only when MaybeExit returns true.
            if(MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Adds the LS URI to a port test result; only the three-argument constructor sets it, so
        /// it is null on failures and on the earlier successful steps.
        /// </summary>
        private class ClusterNetworkTestResult : PortTestResult
        {
            public ClusterNetworkTestResult(bool success, string message) : base(success, message)
            {
            }

            public ClusterNetworkTestResult(bool success, string message, Uri loggingServiceUri) : base(success, message)
            {
                LoggingServiceUri = loggingServiceUri;
            }

            public Uri LoggingServiceUri { get; set; }
        }

        /// <summary>
        /// Forwards mouse events to the base drag helpers; the form has no border
        /// (FormBorderStyle.None), so this is how it is moved.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) => MouseDownDrag(sender, e);
        private void OnMouseMove(object sender, MouseEventArgs e) => MouseMoveDrag(sender, e);
        private void OnMouseUp(object sender, MouseEventArgs e) => MouseUpDrag(sender, e);

        /// <summary>
        /// Wired only to the standalone button; since both radio buttons share one panel, selecting
        /// cluster unchecks standalone and raises this event too.
        /// </summary>
        private void OnClusterRoleCheckedChanged(object sender, EventArgs e)
        {
            UpdateUiItemsVisibility(rbAsStandalone.Checked);
        }

        /// <summary>
        /// With the mode choice visible, standalone shows the LS panel and its test button, while
        /// cluster shows the credentials panel and its own test button. Otherwise the LS panel is
        /// always shown, cluster items are hidden, and the standalone test button is hidden when
        /// the MS is installed in this run.
        /// </summary>
        protected virtual void UpdateUiItemsVisibility(bool isStandaloneInstallationMode)
        {
            if(IsClusterFeatureVisible == true)
            {
                panelMsWhenClustered.Visible = !isStandaloneInstallationMode;
                btnTestAsStandalone.Visible = isStandaloneInstallationMode;
                btnTestAsCluster.Visible = !isStandaloneInstallationMode;
                panelLs.Visible = isStandaloneInstallationMode;
            }
            else
            {
                panelLs.Visible = true;
                panelMsWhenClustered.Visible = false;
                btnTestAsCluster.Visible = false;

                var serviceConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS];
                btnTestAsStandalone.Visible = !serviceConfig.Install;
            }
        }

        /// <summary>
        /// Reads the current text of every field at call time; nothing is trimmed or validated
        /// here.
        /// </summary>
        private UiUserInput GetUserInput()
        {
            return new UiUserInput
            {
                Ip = txtMSip.Text,
                Port = txtMSport.Text,
                LsIp = txtLSip.Text,
                LsPort = txtLSport.Text,
                UserName = txtUserName.Text,
                UserPass = txtUserPassword.Text,
                ClientId = txtClientId.Text,
                ClientSecret = txtClientSecret.Text,
                InstallStandalonePa = rbAsStandalone.Checked,
            };
        }

        /// <summary>
        /// Tests the MS address straight from the text boxes rather than from a UiUserInput
        /// snapshot.
        /// </summary>
        private async Task<PortTestResult> MakeNetworkPortTest()
        {
            return await PortTestResult.TestConnection(txtMSip.Text, txtMSport.Text, CertificateSubjectName);
        }

        /// <summary>
        /// Returns null, empty or comma-free input unchanged; otherwise the first non-empty entry,
        /// so ",a,b" gives "a" and "," gives an empty string.
        /// </summary>
        private static string TakeFirstFromCommaSeparated(string input)
        {
            if (string.IsNullOrEmpty(input) || !input.Contains(','))
            {
                return input;
            }

            return input.Split(',', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;
        }
    }
}
