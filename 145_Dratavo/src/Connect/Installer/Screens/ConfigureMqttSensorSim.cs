/*
 * Collects the MQTT broker address, port and tenant id for the sensor simulator service on one
 * installer wizard screen. A single shared instance is handed out through Instance, and each
 * access fills any still-empty fields from that service's ConfigOverrides or from defaults, then
 * sets whether the tenant field is shown, cleared or read-only. On an update that does not install
 * SOTICONNECTMS, the Load event instead fills the fields from the service's existing JSON app
 * config. Next validates the fields and writes them back into ConfigOverrides before moving on.
 */
using Serilog;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Json;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Installer.Common;
using System;
using System.Collections.Generic;

namespace Dratavo.Connect.Installer.Screens;

public partial class ConfigureMqttSensorSim : BaseInstallForm
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigureMqttSensorSim));
    /// <summary>
    /// Created lazily by Instance and then reused, so text typed into the form stays there when the
    /// user goes back and returns.
    /// </summary>
    private static ConfigureMqttSensorSim? instance;

    /// <summary>
    /// These keys are used both for ConfigOverrides and for reading the AppSettings section of the
    /// JSON file.
    /// </summary>
    private const string ServerAddressConfigName = "server";
    private const string PortConfigName = "port";
    private const string TenantIdConfigName = "tenant_id";

    private ConfigureMqttSensorSim()
    {
        InitializeComponent();
        StyleButton(btnBack, ButtonTypeEnum.BACK);
        StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
        StyleButton(btnNext, ButtonTypeEnum.NEXT);
        // Load is raised only the first time the form is shown, so the JSON prefill runs once per
        // instance.
        Load += PrepopulateInputsOnUpdate;
    }

    /// <summary>
    /// Runs on every access, but only fills fields that are blank, so earlier user edits are kept.
    /// For example, with both fields empty and no "server" or "port" override, the server becomes
    /// InstanceHostName and the port becomes "8883".
    /// </summary>
    internal static ConfigureMqttSensorSim Instance
    {
        get
        {
            instance ??= new();
            if (InstallerConfigs!.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
            {
                if (string.IsNullOrWhiteSpace(instance!.txtConnectServer!.Text))
                {
                    // check to see if the config already contains server so that on upgrade, we don't have to enter it again
                    if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides.ContainsKey(ServerAddressConfigName))
                    {
                        instance.txtConnectServer.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides[ServerAddressConfigName];
                    }
                    else instance.txtConnectServer.Text = InstallerConfigs.InstanceHostName;
                }

                if (string.IsNullOrWhiteSpace(instance.txtConnectPort!.Text))
                {
                    // check to see if the config already contains port so that on upgrade, we don't have to enter it again
                    if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides.ContainsKey(PortConfigName))
                    {
                        instance.txtConnectPort.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides[PortConfigName];
                    }
                    else instance.txtConnectPort.Text = 8883.ToString();
                }
            }

            // The tenant id is locked only when a tenant id is already known and SOTICONNECTMS is
            // being installed.
            instance.txtInstanceId!.ReadOnly = !string.IsNullOrEmpty(InstallerConfigs.TenantId) && InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;

            var tenantIdRequired = InstallerExtras.GetTenantIdRequired(InstallerConfigs);
            if (tenantIdRequired != InstallerExtras.EnumTenantIdRequired.NOTREQUIRED)
            {
                if (InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install && string.IsNullOrWhiteSpace(instance.txtInstanceId!.Text))
                {
                    var configOverrides = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides;
                    // The "mqttServer.tenantId" key is tried first. If it exists,
                    // "mqttServer.tenant_id" is not consulted, so a blank tenantId falls straight
                    // through to InstallerConfigs.TenantId.
                    if (
                        !(configOverrides.TryGetValue("mqttServer.tenantId", out var tid) ||  // in case the key is tenantId (used on fresh install as well as upgrade)
                        configOverrides.TryGetValue("mqttServer.tenant_id", out tid)) ||  // in case the key is tenant_id (used on other commands like modify)
                        string.IsNullOrWhiteSpace(tid))  // in case there is no prior configuration in connect.json
                    {
                        tid = InstallerConfigs.TenantId;
                    }
                    instance.txtInstanceId!.Text = tid;

                    instance.txtInstanceId.Visible = true;
                    instance.label1!.Visible = true;
                }
                else if (!InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
                {
                    // When SOTICONNECTMS is not being installed, the field starts empty, and the
                    // Load prefill may fill it from the JSON file.
                    instance.txtInstanceId!.Text = "";
                }
            }
            // installed services that don't use tenant id
            else
            {
                // Any leftover tenant id is cleared so validation cannot reject it when the tenant
                // id is not required.
                instance.txtInstanceId!.Text = "";
                instance.txtInstanceId.Visible = false;
                instance.label1!.Visible = false;
            }

            return instance;
        }
    }

    private void PrepopulateInputsOnUpdate(object? sender, EventArgs eventArgs)
    {
        var config = InstallerConfigs;
        // Prefilling happens only on updates where SOTICONNECTMS is not also being installed. In
        // that case Instance left the server and port untouched.
        if (!config.SetupMethod.IsUpdate() || config.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install)
        {
            return;
        }

        try
        {
            Cursor = Cursors.WaitCursor;

            // A missing AppSettingsDestinationPath, or a path helper that fails, lands in the
            // catch and only logs a warning.
            var jsonPath = Paths.GetPathForAppConfigJson(config.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].AppSettingsDestinationPath!);

            PrefillFromAppConfig(jsonPath);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "Could not pre-populate mqtt sensor sim inputs");
        }
        finally
        {
            // Resets the cursor even when the path lookup throws.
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
            JsonConfig jsonConfig = new JsonConfig(Log.Wrap());

            // Reads the three keys from the "AppSettings" section in a single call.
            var result = jsonConfig.ExtractSettingFromJsonFile<string>(jsonPath, [ServerAddressConfigName, PortConfigName, TenantIdConfigName], "AppSettings");

            // now set form fields
            txtConnectServer.Text = result.GetValueOrDefault(ServerAddressConfigName, string.Empty);
            // A key missing from the file becomes an empty string and overwrites whatever the
            // field held.
            txtConnectPort.Text = result.GetValueOrDefault(PortConfigName, string.Empty);
            txtInstanceId.Text = result.GetValueOrDefault(TenantIdConfigName, string.Empty);
        }
        catch (Exception exception)
        {
            Log.Warning(exception, "Could not pre-populate mqtt sensor sim inputs");
        }
    }

    /// <summary>
    /// Checks run in order, and the first one that fails shows its message and returns false
    /// without writing anything. The tenant rules go both ways: it must be filled when REQUIRED and
    /// must be empty when NOTREQUIRED.
    /// </summary>
    private bool ValidateAndSaveChoices()
    {
        var tenantIdRequired = InstallerExtras.GetTenantIdRequired(InstallerConfigs);
        if (tenantIdRequired == InstallerExtras.EnumTenantIdRequired.REQUIRED && string.IsNullOrWhiteSpace(txtInstanceId!.Text))
        {
            MessageBox.Show(Properties.Resources.ConfigureMqttSim_EmptyTenantId);
            return false;
        }

        if (tenantIdRequired == InstallerExtras.EnumTenantIdRequired.NOTREQUIRED && !string.IsNullOrWhiteSpace(txtInstanceId!.Text))
        {
            MessageBox.Show(Properties.Resources.ConfigureMqttSim_NonEmptyTenantId);
            return false;
        }

        if (string.IsNullOrWhiteSpace(txtConnectServer!.Text))
        {
            MessageBox.Show(Properties.Resources.ConfigureMqttSim_MQTTBrokerAddressRequired);
            return false;
        }

        if (string.IsNullOrWhiteSpace(txtConnectPort!.Text))
        {
            MessageBox.Show(Properties.Resources.ConfigureMqttSim_MQTTBrokerPortRequired);
            return false;
        }

        var configOverrides = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTSIMMQTTSENS].ConfigOverrides;

        // The overrides are written only after every check passes, and the tenant id is stored
        // even when it is empty.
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
        // The wizard advances only when the values were saved.
        if (ValidateAndSaveChoices())
        {
            Navigation.Next(this);
        }
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
        if (MaybeExit(this))
        {
            // Exits only if MaybeExit returns true.
            System.Windows.Forms.Application.Exit();
        }
    }

    /// <summary>
    /// The form has no border, so these handlers pass mouse events to the base class drag helpers
    /// to let the user move the window.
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
}
