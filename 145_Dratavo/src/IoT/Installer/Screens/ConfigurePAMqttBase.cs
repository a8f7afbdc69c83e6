/*
 * A wizard screen that collects where a protocol adapter service reaches the MS and LS endpoints,
 * whether it installs standalone or as part of a cluster, and, for cluster mode, API credentials
 * and an adapter name. Subclasses supply ServiceName and ClusterizationCustomization.
 * FirstTimeInitialize fills the fields from InstallerConfigs, and RefreshInstance decides whether
 * the standalone/cluster choice is offered. Next checks for blank endpoints, runs the connection
 * and permission checks in cluster mode, then writes the choices back to InstallerConfigs and
 * navigates on.
 */
namespace Dratavo.IoT.Installer.Screens;

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

using Common.Services;

using Common;

using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Properties;
using Dratavo.IoT.Installer.TestResult;

using log4net;
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Installer.Common.Services;

public partial class ConfigurePAMqttBase : BaseInstallForm
{
    /// <summary>
    /// Failure details from the clusterization checks go here, while the user only sees a generic
    /// resource message.
    /// </summary>
    protected static readonly ILog Log = LogManager.GetLogger("Installer");

    /// <summary>
    /// Static, so it is shared by every instance and subclass of this form. It stays null until the
    /// first RefreshInstance and is compared on later calls to detect a change in availability.
    /// </summary>
    private static bool? isClusterFeatureVisible;

    /// <summary>
    /// Creates ConfigurePAMqttBase object.
    /// </summary>
    protected ConfigurePAMqttBase()
    {
        // Must run first, because the buttons styled below are created here.
        InitializeComponent();

        this.StyleButton(this.btnBack, ButtonTypeEnum.BACK);
        this.StyleButton(this.btnCancel, ButtonTypeEnum.CANCEL);
        this.StyleButton(this.btnNext, ButtonTypeEnum.NEXT);
    }

    /// <summary>
    /// Gets the name of the protocol adapter service being configured.
    /// </summary>
    protected virtual ServiceNamesEnum ServiceName { get; }

    /// <summary>
    /// Passed to GetProtocolAdapterForClusterizationAsync when checking adapter permission; a
    /// subclass may leave it null.
    /// </summary>
    protected virtual IComponentClusterizationCustomization? ClusterizationCustomization { get; }

    /// <summary>
    /// Perform all necessary actions to initialize the form at the first time
    /// </summary>
    protected void FirstTimeInitialize()
    {
        // The ports are read from the MS and LS service configs, not from the pa_connectTo keys
        // this form writes on Next.
        this.txtMSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Ms].ConfigInDbOverrides["ms_listenTo_pa_port"];
        this.txtLSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.LS].ConfigOverrides["ls_listen_port"];
        this.txtClientId.Text = InstallerConfigs.ClusterConfigMsApiClientId;
        this.txtClientSecret.Text = InstallerConfigs.ClusterConfigMsApiClientSecret;
        this.txtUserName.Text = InstallerConfigs.ClusterConfigMsApiUserName;
        this.txtUserPassword.Text = InstallerConfigs.ClusterConfigMsApiUserPassword;
        this.txtPaName.Text = InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"];

        // Outside HA-instance mode the MS is on this host; in HA-instance mode it is
        // BossMsHostName. The addresses are prefilled only when MS is installed by this setup;
        // otherwise the user types them.
        var masterBoss = InstallerConfigs.SetupMethod != InstallMode.HaInstance ? InstallerConfigs.InstanceHostName : BossMsHostName;
        if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Ms].Install)
        {
            this.txtMSip.Text = masterBoss;
            this.txtLSip.Text = InstallerConfigs.ClusterHostName;
        }
    }

    /// <summary>
    /// Prepares the UI elements to be rendered
    /// </summary>
    /// <param name="instance">ConfigurePAMqttBase object.</param>
    protected static void RefreshInstance(ConfigurePAMqttBase instance)
    {
        // && binds tighter than ||, so this is (MS not installed and Decentralized) or HaInstance.
        // For example, HaInstance with MS installed still offers the cluster choice.
        var isClusterFeatureAvailable = !InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Ms].Install && InstallerConfigs.SetupMethod == InstallMode.Decentralized ||
                                        InstallerConfigs.SetupMethod == InstallMode.HaInstance;

        // If availability flipped since the last refresh, the choice falls back to standalone so
        // that a now-hidden cluster selection is not kept. On the first call the flag is null and
        // nothing is reset.
        if (isClusterFeatureVisible != null && isClusterFeatureVisible != isClusterFeatureAvailable)
        {
            instance.rbAsStandalone.Checked = true;
        }

        isClusterFeatureVisible = isClusterFeatureAvailable;

        instance.rbAsStandalone.Visible = isClusterFeatureAvailable;
        instance.rbAsCluster.Visible = isClusterFeatureAvailable;
        instance.lblInstallPaAs.Visible = isClusterFeatureAvailable;

        // Runs after the static flag is updated, because UpdateUiItemsVisibility reads it.
        instance.UpdateUiItemsVisibility(instance.rbAsStandalone.Checked);
    }

    /// <summary>
    /// Queries adapter permission only if the MS connection check passed, and returns the first
    /// failing result or the permission result. Saving is left to the caller.
    /// </summary>
    private async Task<PortTestResult> ValidateAndSaveClusterizedModeChoicesAsync(UiUserInput userInput)
    {
        var checkMsConnectionResult = await this.CheckMsConnectionAsync(userInput).ConfigureAwait(false);
        if (checkMsConnectionResult.Success)
        {
            checkMsConnectionResult = await this.CheckUserPermissionForPaClusteringAsync().ConfigureAwait(false);
        }

        return checkMsConnectionResult;
    }

    private async Task<PortTestResult> CheckMsConnectionAsync(UiUserInput userInput)
    {
        // InitializeMsConnection comes from the base form. On failure the detail is logged and the
        // user gets the generic authorization-failure text.
        var clusterizationOperation = this.InitializeMsConnection(userInput);

        if (!clusterizationOperation.IsSuccess)
        {
            Log.Error($"{nameof(ClusterizationService)} initialization faild: {clusterizationOperation.ErrorMessage}");
            return new PortTestResult(false, Resources.Common_ConnectAuthorizationFail);
        }

        return new PortTestResult(true, Resources.Common_ConnectSuccess);
    }

    private async Task<PortTestResult> CheckUserPermissionForPaClusteringAsync()
    {
        // A failure here is reported to the user as a missing protocol-adapter permission,
        // whatever the logged cause.
        var checkModpaPermissionResult = await ClusterizationService.GetProtocolAdapterForClusterizationAsync(this.ClusterizationCustomization).ConfigureAwait(false);
        if (!checkModpaPermissionResult.IsSuccess)
        {
            Log.Error($"{nameof(ClusterizationService)} fail to get PA: {checkModpaPermissionResult.ErrorMessage}");
            return new PortTestResult(false, Resources.Common_MissingProtocolAdapterPermission);
        }

        return new PortTestResult(true, Resources.Common_ConnectSuccess);
    }

    private void SaveClusteraziedModeChoices(UiUserInput userInput)
    {
        // The credentials are written to the shared cluster settings rather than to this service's
        // config, so every adapter screen sees the last values saved.
        InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["pa_connectTo_ms_ip"] = userInput.Ip;
        InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["pa_connectTo_ms_port"] = userInput.Port;
        InstallerConfigs.ServiceConfigs[this.ServiceName].LogServiceIp = userInput.LsIp;
        InstallerConfigs.ServiceConfigs[this.ServiceName].LogServicePort = userInput.LsPort;
        InstallerConfigs.ClusterConfigMsApiClientId = userInput.ClientId;
        InstallerConfigs.ClusterConfigMsApiClientSecret = userInput.ClientSecret;
        InstallerConfigs.ClusterConfigMsApiUserName = userInput.UserName;
        InstallerConfigs.ClusterConfigMsApiUserPassword = userInput.UserPass;
        InstallerConfigs.ServiceConfigs[this.ServiceName].InstallAsPartOfCluster = true;
    }

    private bool SaveStandaloneModeChoices(UiUserInput userInput)
    {
        // Leaves the stored cluster credentials untouched and clears the cluster flag. It returns
        // true unconditionally, so BtnNext can treat both branches the same way.
        InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["pa_connectTo_ms_ip"] = userInput.Ip;
        InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["pa_connectTo_ms_port"] = userInput.Port;
        InstallerConfigs.ServiceConfigs[this.ServiceName].LogServiceIp = userInput.LsIp;
        InstallerConfigs.ServiceConfigs[this.ServiceName].LogServicePort = userInput.LsPort;
        InstallerConfigs.ServiceConfigs[this.ServiceName].InstallAsPartOfCluster = false;
        return true;
    }

    private async void BtnTest_Click(object sender, EventArgs e)
    {
        // Tests the MS address and port with the MQTT certificate subject and shows the message
        // whether or not it succeeded.
        var result = await this.MakeNetworkPortTest();
        MessageBox.Show(this, result.Message);
    }

    private async void BtnTestAsCluster_Click(object sender, EventArgs e)
    {
        // The three checks are chained, and each runs only if the previous one succeeded. The
        // message of the last check that ran is shown.
        var result = await this.MakeNetworkPortTest();

        if (result.Success)
        {
            var userInput = GetUserInput();
            result = ThreadSafeGUI.RunSync(() => this.CheckMsConnectionAsync(userInput));
        }

        if (result.Success)
        {
            result = ThreadSafeGUI.RunSync(this.CheckUserPermissionForPaClusteringAsync);
        }

        MessageBox.Show(this, result.Message);
    }

    private void BtnViewLog_Click(object sender, EventArgs e)
    {
        this.ViewLog();
    }

    private void BtnBack_Click(object sender, EventArgs e)
    {
        Navigation.Back(this);
    }

    private void BtnNext_Click(object sender, EventArgs e)
    {
        var userInput = GetUserInput();
        // Both the MS address and the MS port must be non-blank before anything is saved.
        if (!NotBlank(userInput.Ip, userInput.Port))
        {
            MessageBox.Show(this, Resources.Common_MsConnectionInfoRequired);
            return;
        }

        if (!NotBlank(userInput.LsIp, userInput.LsPort))
        {
            MessageBox.Show(this, Resources.Common_LsConnectionInfoRequired);
            return;
        }

        var success = false;
        if (this.rbAsStandalone.Checked)
        {
            success = this.SaveStandaloneModeChoices(userInput);
        }
        else
        {
            // Cluster mode saves only after the connection and permission checks pass.
            var checkconnectionResult = ThreadSafeGUI.RunSync(() => this.ValidateAndSaveClusterizedModeChoicesAsync(userInput));

            success = checkconnectionResult.Success;
            if (checkconnectionResult.Success)
            {
                this.SaveClusteraziedModeChoices(userInput);
            }
            else
            {
                // Reached only on failure, so the caption resolves to Common_ConnectFailed.
                MessageBox.Show(this, checkconnectionResult.Message, checkconnectionResult.Success ? Resources.Common_ConnectSuccess : Resources.Common_ConnectFailed);
            }
        }

        if (success)
        {
            // The adapter name is stored only after a successful save, in either mode, just before
            // moving on.
            InstallerConfigs.ServiceConfigs[this.ServiceName].ConfigOverrides["oneTimeInitSettings.overridePaName"] = this.txtPaName.Text;
            Navigation.Next(this);
        }
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
        // Exits only if the base prompt in MaybeExit returns true.
        if (MaybeExit(this)) Application.Exit();
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
        // The designer sets FormBorderStyle.None, so dragging the window is handled by these
        // forwarded mouse events.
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

    private void OnClusterRoleCheckedChanged(object sender, EventArgs e)
    {
        // Only rbAsStandalone is wired to this handler. Both radio buttons share the form as their
        // container, so checking rbAsCluster unchecks rbAsStandalone and still raises this event.
        this.UpdateUiItemsVisibility(this.rbAsStandalone.Checked);
    }

    private void UpdateUiItemsVisibility(bool isStandaloneInstallationMode)
    {
        // When the choice is offered, the credential panel and cluster test appear only in cluster
        // mode and the plain test only in standalone mode. Otherwise the cluster parts are hidden
        // and the plain test is shown only when MS is not installed by this setup.
        if (isClusterFeatureVisible.GetValueOrDefault())
        {
            // cluster-mode
            this.pAsCluster.Visible = !isStandaloneInstallationMode;
            this.btnTest.Visible = isStandaloneInstallationMode;
            this.btnTestAsCluster.Visible = !isStandaloneInstallationMode;
        }
        else
        {
            this.pAsCluster.Visible = false;
            this.btnTestAsCluster.Visible = false;

            var serviceConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.Ms];
            this.btnTest.Visible = !serviceConfig.Install;
        }
    }

    private UiUserInput GetUserInput()
    {
        // Takes a snapshot of the current field texts so that later checks and saves use one
        // consistent set of values.
        return new UiUserInput
        {
            Ip = this.txtMSip.Text,
            Port = this.txtMSport.Text,
            LsIp = this.txtLSip.Text,
            LsPort = this.txtLSport.Text,
            UserName = this.txtUserName.Text,
            UserPass = this.txtUserPassword.Text,
            ClientId = this.txtClientId.Text,
            ClientSecret = this.txtClientSecret.Text,
            InstallStandalonePa = this.rbAsStandalone.Checked
        };
    }

    private async Task<PortTestResult> MakeNetworkPortTest()
    {
        // Only the MS endpoint is tested; the LS fields are not checked here.
        return await PortTestResult.TestConnection(this.txtMSip.Text, this.txtMSport.Text, CertificateSubjectName.Mqtt);
    }

    /// <summary>
    /// Adds the LS endpoint and the mode flag to the MS connection input that GetUserInput fills.
    /// </summary>
    private class UiUserInput : MsConnectionUserInput
    {
        public string LsIp;
        public string LsPort;
        public bool IsUseTenantId;
        public bool InstallStandalonePa;
    }
}
