/*
 * Drives the installer wizard from screen to screen by keeping a stack of visited forms and
 * choosing the next form from the current form's type and the selected setup mode. Next saves the
 * current form's UI state and calls a routing method for the mode, which pushes the next singleton
 * form. It then loads and shows the new top of the stack and hides the old form after a short
 * delay on a background task. Back pops the stack and shows the previous form again, and
 * Next_AndBackOnly pushes a form the caller chooses without using the routing tables. Routing
 * reads shared static installer settings through small predicates such as YES, ONLY and
 * INCLUDEINTOCLUSTER, and a form with no route raises ArgumentException.
 */
using System.Diagnostics.CodeAnalysis;
using Serilog;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.Logging;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Screens;
using ConfigurePerformanceProfile = Dratavo.Connect.Installer.Screens.ConfigurePerformanceProfile;

namespace Dratavo.Connect.Installer;

/// <summary>
/// All state here is static, so one wizard flow per process shares the breadcrumb stack. Each
/// routing call reports its decision only by pushing at most one form onto that stack, and Next
/// reads the decision back with Peek.
/// </summary>
internal static class Navigation
{
    /// <summary>
    /// Milliseconds the background task waits before hiding the form being left. The new form is
    /// shown first, so during this gap both forms are visible rather than neither.
    /// </summary>
    private const int FORMSWITCHDELAY = 50;

    private static readonly ILogger Log = new LazyLogger(typeof(Navigation));

    /// <summary>
    ///     This is a list of visited views, which is used for backing up.
    /// </summary>
    private static Stack<BaseInstallForm> breadCrumbs = new(new BaseInstallForm[] { Welcome.Instance }); //starting with top-level form

    /// <summary>
    /// Moves from the given form to the form chosen for the current SetupMethod. Routing matches on
    /// the runtime type of the form passed in, so the caller must pass the form that is on display.
    /// If routing throws for an unknown form, nothing is shown or hidden, but SaveUIState has
    /// already run.
    /// </summary>
    internal static void Next(BaseInstallForm current)
    {
        // State is saved before routing, so any values SaveUIState writes are already in place
        // when the routing predicates read InstallerConfigs and the other BaseInstallForm
        // settings.
        current.SaveUIState();
        // The switch has no default. A SetupMethod without a case pushes nothing, and the lines
        // below then reload and show again whatever form is already on top.
        switch (BaseInstallForm.InstallerConfigs.SetupMethod)
        {
            case InstallMode.Install:
                Next_Install(current);
                break;
            case InstallMode.Uninstall:
                Next_UnInstall(current);
                break;
            // Version updates and configuration updates share one routing table, Next_Update.
            // Inside it, UPDATE_MS_FAILOVER_INSTANCE and the CloudLink flag decide the branches
            // that depend on the kind of update.
            case InstallMode.UpdateVersion:
            case InstallMode.UpdateConfig:
                Next_Update(current);
                break;
            case InstallMode.FailoverInstall:
                Next_FailoverInstall(current);
                break;
            case InstallMode.FailoverSynchronize:
                Next_FailoverConfigUpdate(current);
                break;
            case InstallMode.ChangeDbConnStr:
                Next_ChangeDbConnString(current);
                break;
            case InstallMode.RepairDtd:
                Next_RepairDtd(current);
                break;
            case InstallMode.CreateBackup:
                Next_CreateBackup(current);
                break;
            case InstallMode.UpdateBackup:
                Next_UpdateBackup(current);
                break;
            case InstallMode.RestoreBackup:
                Next_RestoreBackup(current);
                break;
        }

        // The top of the stack is now the form the routing method pushed. Its LoadUIState runs
        // before Show, so whatever it restores is in place when the form becomes visible.
        breadCrumbs.Peek().LoadUIState();
        breadCrumbs.Peek().Show();

        //hide current one after a while.
        Task.Factory.StartNew(() =>
        {
            // The sleep runs on a thread-pool thread, so the UI thread stays free to paint the
            // newly shown form during the delay.
            Thread.Sleep(FORMSWITCHDELAY);
            // A form must be hidden on the thread that owns it, so the call is sent back through
            // Invoke instead of being made directly from the background task.
            current.Invoke(() => { current.Hide(); });
        });
    }

    /// <summary>
    /// Shows a form the caller chooses, without using the routing tables. Because next is pushed on
    /// top of current, a later Back from next pops it and returns to current. A later Next from
    /// next still goes through the mode tables, which throw if next has no case there.
    /// </summary>
    internal static void Next_AndBackOnly(BaseInstallForm current,
        BaseInstallForm next)
    {
        current.SaveUIState();
        next.LoadUIState();
        next.Show();
        // Next pushes before showing, while this method pushes after Show. The stack ends up the
        // same either way, so Back treats this form like any routed one.
        breadCrumbs.Push(next);

        //hide current one after a while.
        Task.Factory.StartNew(() =>
        {
            Thread.Sleep(FORMSWITCHDELAY);
            current.Invoke(() => { current.Hide(); });
        });
    }

    /// <summary>
    /// Returns to the form just below the top of the stack. It assumes current is the top element,
    /// because Pop removes whatever is on top regardless of the argument.
    /// </summary>
    internal static void Back(BaseInstallForm current)
    {
        current.SaveUIState();
        // On the first screen the stack holds only Welcome. Popping it leaves the stack empty, and
        // the Peek below then throws InvalidOperationException, so Back can only be used once at
        // least one form has been pushed.
        breadCrumbs.Pop();
        // Nothing is pushed here. The earlier form's own LoadUIState restores it before it is
        // shown again.
        breadCrumbs.Peek().LoadUIState();
        breadCrumbs.Peek().Show();

        //hide current one after a while.
        Task.Factory.StartNew(() =>
        {
            Thread.Sleep(FORMSWITCHDELAY);
            current.Invoke(() => { current.Hide(); });
        });
    }

    /// <summary>
    ///     Navigation for install mode.
    /// </summary>
    /// <param name="current">Current location of the screen.</param>
    private static void Next_Install(BaseInstallForm current)
    {
        // Screens reached by both fresh installs and failover installs share their routing in
        // Next_CommonForInstallAndFailoverInstall. When that method handles current it has already
        // pushed the next form, so the switch below must be skipped to avoid a second push.
        if (Next_CommonForInstallAndFailoverInstall(current))
        {
            return;
        }

        switch (current)
        {
            case Welcome:
                // When components are already installed, the typical-or-custom choice is skipped
                // and the user goes straight to component selection.
                if (BaseInstallForm.PreviouslyInstalledComponents.Any())
                {
                    breadCrumbs.Push(SelectComponents.Instance);
                }
                else
                {
                    breadCrumbs.Push(TypicalOrCustom.Instance);
                }

                break;
            case TypicalOrCustom:
                // A custom install lets the user pick components. A typical install skips
                // SelectComponents and jumps to the first configuration screen among the services
                // already marked for install.
                if (!BaseInstallForm.IsTypicalInstall)
                {
                    breadCrumbs.Push(SelectComponents.Instance);
                }
                else
                {
                    // Typical routing takes the first selected service in a fixed order:
                    // management service, file store, the five PA services, the three simulators,
                    // then InstallPath. When the management service is not selected, the
                    // certificate screens are bypassed, and the file store goes to DBSQL at once.
                    if (YES(ServiceNamesEnum.SOTICONNECTMS))
                    {
                        breadCrumbs.Push(ManagementServiceConfig.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                    {
                        breadCrumbs.Push(Screens.DBSQL.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTADMINUTILITY))
                    {
                        // Reached when none of the services above is selected. The admin utility
                        // and the fallback below both lead to InstallPath.
                        breadCrumbs.Push(InstallPath.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }
                }

                break;
            case SelectComponents:
                // In a custom install without the management service, any listed service goes
                // first to Certificates. With the management service, Certificates is reached
                // later through ManagementServiceConfig and ConfigurePerformanceProfile.
                if (YES(ServiceNamesEnum.SOTICONNECTMS))
                {
                    breadCrumbs.Push(ManagementServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS,
                          ServiceNamesEnum.SOTICONNECTPAREST,
                          ServiceNamesEnum.SOTICONNECTPAMQTT,
                          ServiceNamesEnum.SOTICONNECTPAMQTTRPC,
                          ServiceNamesEnum.SOTICONNECTPASNMP,
                          ServiceNamesEnum.SOTICONNECTPAONVIF,
                          ServiceNamesEnum.SOTICONNECTSIMMQTT,
                          ServiceNamesEnum.SOTICONNECTSIMMQTTSENS,
                          ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(Certificates.Instance);
                }
                else
                {
                    // Reached when only services outside that list are selected, for example only
                    // the database or the admin utility. With the database, InstallPath then leads
                    // on to DBSQL, and from there to Warning or Final.
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ManagementServiceConfig:
                // In install mode, the management service path always passes through the
                // performance profile screen before Certificates.
                breadCrumbs.Push(ConfigurePerformanceProfile.Instance);
                break;
            case ConfigurePerformanceProfile:
                breadCrumbs.Push(Certificates.Instance);
                break;
            case Certificates:
                // Picks the first follow-up screen in chain order. Example: with the database,
                // file store and PAONVIF selected and the management service not selected,
                // Certificates leads to Certificates2, FileStoreServiceConfig, CertificatesFsHttp,
                // ConfigurePAOnvif, InstallPath and DBSQL. DBSQL then goes to Warning or Final,
                // because FileStoreServiceConfig is already on the stack.
                if (YES(ServiceNamesEnum.SOTICONNECTDATABASE))
                {
                    breadCrumbs.Push(Certificates2.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    // Without the database, the file store goes to DBSQL first. When the
                    // management service is not selected, the DBSQL case below then sends it on to
                    // FileStoreServiceConfig, because that form is not yet on the stack.
                    breadCrumbs.Push(Screens.DBSQL.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case Certificates2:
                // In install routing, Certificates2 follows Certificates only when the database is
                // selected. So the file store is configured here directly, and DBSQL comes later
                // from InstallPath.
                if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case InstallPath:
            {
                // Database installs visit DBSQL after the install path. The DBSQL case then
                // chooses between InitialUser, FileStoreServiceConfig and the closing screens.
                if (YES(ServiceNamesEnum.SOTICONNECTDATABASE))
                {
                    breadCrumbs.Push(Screens.DBSQL.Instance);
                }
                else
                {
                    // Warning.ShouldWarnUser decides whether an extra Warning screen comes before
                    // Final. The Warning case below always continues to Final.
                    if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }
                }

                break;
            }
            case Warning:
                breadCrumbs.Push(Final.Instance);
                break;
            // ManagementService needs an initial user. FileStore alone continues to its
            // configuration screen, unless that screen was already passed on the way here
            // (Database selected: Certificates2, FileStore, ..., InstallPath, DBSQL).
            case Screens.DBSQL:
            {
                if (YES(ServiceNamesEnum.SOTICONNECTMS))
                {
                    breadCrumbs.Push(InitialUser.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS) && !breadCrumbs.Any(f => f is FileStoreServiceConfig))
                {
                    // Example: with only the file store selected, the route is SelectComponents,
                    // Certificates, DBSQL, then this push, then CertificatesFsHttp, the service
                    // chain and InstallPath. Since the database is not selected, InstallPath ends
                    // at Warning or Final, not at DBSQL again.
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else
                {
                    if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }
                }

                break;
            }
            case InitialUser:
            {
                // PUSH IF WE HIT WARNING
                if (Warning.Instance.ShouldWarnUser())
                {
                    breadCrumbs.Push(Warning.Instance);
                }
                else
                {
                    breadCrumbs.Push(Final.Instance);
                }

                break;
            }
            default:
                // Any form not matched here or in the common routing, Final for example, throws.
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    ///     Navigation for both install mode and failover install mode - on the common screens.
    /// </summary>
    /// <param name="current"></param>
    /// <returns>whether the screen we are on is one of the "common" screens</returns>
    private static bool Next_CommonForInstallAndFailoverInstall(BaseInstallForm current)
    {
        // Starts true and is cleared only by the default branch, so each matched case reports that
        // it has pushed a form.
        var handled = true;
        switch (current)
        {
            // The file store configuration is always followed by its HTTP certificate form, in
            // both install and failover install.
            case FileStoreServiceConfig:
                breadCrumbs.Push(CertificatesFsHttp.Instance);
                break;
            case CertificatesFsHttp:
                // After the file store, the chain goes on to the PA services. Each later case
                // starts its checks one step further along the same order: PAREST, PAMQTT,
                // PAMQTTRPC, PASNMP, PAONVIF, SIMMQTT, SIMMQTTSENS, SIMGENTHERMAL, then
                // InstallPath. So each selected service is visited once, in that order.
                if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePARest:
                // Cluster membership is checked with InstallAsPartOfCluster instead of Install.
                // When it is set, PAREST gets two extra cluster screens before the chain continues
                // at PAMQTT.
                if (INCLUDEINTOCLUSTER(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARestClusterSelectPA.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePARestClusterSelectPA:
                // Only the PAREST cluster flow has a second screen. The PAMQTT and PAMQTTRPC
                // cluster flows go straight on from their select screens.
                breadCrumbs.Push(ConfigurePARestClusterFinal.Instance);
                break;
            case ConfigurePARestClusterFinal:
                // Continues the chain from the service after PAREST, exactly as ConfigurePARest
                // does when clustering is off.
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqtt:
                // Same pattern as PAREST: clustering inserts ConfigurePAMqttClusterSelectPA, which
                // then continues the chain from PAMQTTRPC.
                if (INCLUDEINTOCLUSTER(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqttClusterSelectPA.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqttClusterSelectPA:
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqttRpc:
                // Clustering inserts ConfigurePAMqttRpcClusterSelectPA. PASNMP, PAONVIF and the
                // simulators have no cluster screens in this routing.
                if (INCLUDEINTOCLUSTER(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpcClusterSelectPA.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqttRpcClusterSelectPA:
                if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePASnmp:
                // From here on, the branches only skip forward. None of the remaining screens
                // inserts an extra form.
                if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAOnvif:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureMqttSim:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureMqttSensorSim:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureGenericThermalSim:
                // The last simulator in the order always leads to InstallPath. What follows
                // InstallPath is decided by the switch of each mode, not here.
                breadCrumbs.Push(InstallPath.Instance);
                break;
            default:
                // Not a common screen, so the caller falls through to its own switch, which either
                // routes the form or throws.
                handled = false;
                break;
        }

        return handled;
    }

    /// <summary>
    /// Uninstall flow: Welcome, SelectComponents, then DBSQL only if the database or file store is
    /// selected, an optional ConfigureCleanupOptions screen, and Final. YES reads the same Install
    /// flags in this mode.
    /// </summary>
    private static void Next_UnInstall(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(SelectComponents.Instance);
                break;
            case SelectComponents:
                // The management service alone never reaches DBSQL here, because only the database
                // and the file store are checked.
                if (YES(ServiceNamesEnum.SOTICONNECTDATABASE,
                        ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(Screens.DBSQL.Instance);
                }
                else
                {
                    breadCrumbs.Push(Final.Instance);
                }

                break;
            case Screens.DBSQL:
                // Cleanup options are offered for the management service, or for the file store
                // when BaseInstallForm.CanDoFsCleanup is set. A selection that contains only the
                // database goes straight to Final.
                if (YES(ServiceNamesEnum.SOTICONNECTMS) ||
                    (YES(ServiceNamesEnum.SOTICONNECTFSS) && BaseInstallForm.CanDoFsCleanup))
                {
                    breadCrumbs.Push(ConfigureCleanupOptions.Instance);
                }
                else
                {
                    breadCrumbs.Push(Final.Instance);
                }

                break;
            case ConfigureCleanupOptions:
                breadCrumbs.Push(Final.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// Update flow for both UpdateVersion and UpdateConfig. It differs from install in three ways:
    /// DBSQL comes right after component selection, no cluster screens are offered, and a
    /// CloudLinkCertificate screen may follow Certificates.
    /// </summary>
    private static void Next_Update(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(SelectComponents.Instance);
                break;
            case SelectComponents:
                // With the database or file store, the connection is configured first. DBSQL then
                // routes to the management service screens or to Certificates.
                if (YES(ServiceNamesEnum.SOTICONNECTDATABASE,
                        ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(Screens.DBSQL.Instance);
                }
                else if (ONLY(ServiceNamesEnum.SOTICONNECTADMINUTILITY))
                {
                    // ONLY is true when the admin utility is the single component with Install
                    // set, so such an update goes straight to the install path with no certificate
                    // or service screens.
                    breadCrumbs.Push(InstallPath.Instance);
                }
                else
                {
                    breadCrumbs.Push(Certificates.Instance);
                }

                break;
            case ManagementServiceConfig:
                // In a failover management service update, the performance profile and
                // Certificates screens are skipped. Certificates2 appears only when
                // FAILOVER_NEED_HTTP_CERT is true; otherwise the service chain starts at the file
                // store.
                if (UPDATE_MS_FAILOVER_INSTANCE())
                {
                    if (FAILOVER_NEED_HTTP_CERT())
                    {
                        breadCrumbs.Push(Certificates2.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    // This break ends the case from inside the failover branch, so the performance
                    // profile push below runs only for an update that is not a failover update.
                    break;
                }

                breadCrumbs.Push(ConfigurePerformanceProfile.Instance);
                break;
            case ConfigurePerformanceProfile:
                breadCrumbs.Push(Certificates.Instance);
                break;
            case Certificates:
                // When the installer settings ask for it, CloudLinkCertificate is inserted before
                // the rest of the chain. Its own case then makes the same checks this case would
                // have made.
                if (BaseInstallForm.InstallerConfigs.ShouldShowCloudLinkCertificateStep)
                {
                    breadCrumbs.Push(CloudLinkCertificate.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTDATABASE))
                {
                    breadCrumbs.Push(Certificates2.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case CloudLinkCertificate:
                if (YES(ServiceNamesEnum.SOTICONNECTDATABASE))
                {
                    breadCrumbs.Push(Certificates2.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case Certificates2:
                if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            // ReSharper disable once StringLiteralTypo
            case FileStoreServiceConfig:
                // The file store configuration is again followed by its HTTP certificate form, as
                // in install routing.
                breadCrumbs.Push(CertificatesFsHttp.Instance);
                break;
            case CertificatesFsHttp:
                if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePARest:
                // Update routing has no INCLUDEINTOCLUSTER check, so the chain moves straight to
                // the next selected service.
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqtt:
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqttRpc:
                if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePASnmp:
                if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAOnvif:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureMqttSim:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureMqttSensorSim:
                if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigureGenericThermalSim:
                breadCrumbs.Push(InstallPath.Instance);
                break;
            case InstallPath:
            {
                // Unlike install, InstallPath in update never leads to DBSQL. When DBSQL is
                // needed, it is visited right after SelectComponents.
                if (Warning.Instance.ShouldWarnUser())
                {
                    breadCrumbs.Push(Warning.Instance);
                }
                else
                {
                    breadCrumbs.Push(Final.Instance);
                }

                break;
            }
            case Warning:
                breadCrumbs.Push(Final.Instance);
                break;
            case Screens.DBSQL:
            {
                // Example: in a failover scenario, a management service update goes DBSQL,
                // ConfigureFailoverInstance, ManagementServiceConfig, then Certificates2 or the
                // service chain. A normal update goes DBSQL, ManagementServiceConfig,
                // ConfigurePerformanceProfile, Certificates.
                if (YES(ServiceNamesEnum.SOTICONNECTMS))
                {
                    if (UPDATE_MS_FAILOVER_INSTANCE())
                    {
                        breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(ManagementServiceConfig.Instance);
                    }
                }
                else
                {
                    // Without the management service, the flow joins the certificate chain
                    // directly.
                    breadCrumbs.Push(Certificates.Instance);
                }

                break;
            }
            case ConfigureFailoverInstance:
                // After the failover instance is chosen, the management service screen follows,
                // and its case above takes the failover branch.
                breadCrumbs.Push(ManagementServiceConfig.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// Failover install flow. Screens shared with a fresh install are routed by the common handler
    /// first. This switch adds the fixed opening of Welcome, SelectComponents, Certificates,
    /// ConfigureFailoverInstance and ManagementServiceConfig, and it sends InstallPath directly to
    /// Final with no Warning check.
    /// </summary>
    private static void Next_FailoverInstall(BaseInstallForm current)
    {
        if (Next_CommonForInstallAndFailoverInstall(current))
        {
            return;
        }

        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(SelectComponents.Instance);
                break;
            case SelectComponents:
                // Unlike a fresh install, SelectComponents always leads to Certificates here,
                // whatever components are selected.
                breadCrumbs.Push(Certificates.Instance);
                break;
            case Certificates:
                breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                break;
            case ConfigureFailoverInstance:
                breadCrumbs.Push(ManagementServiceConfig.Instance);
                break;
            case ManagementServiceConfig:
                // Certificates2 is shown only when FAILOVER_NEED_HTTP_CERT is true. Otherwise the
                // chain starts at the file store or at the first selected PA or simulator service.
                if (FAILOVER_NEED_HTTP_CERT())
                {
                    breadCrumbs.Push(Certificates2.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case Certificates2:
                // Once the HTTP certificate is settled, the chain continues with the same checks
                // as after ManagementServiceConfig.
                if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTT))
                {
                    breadCrumbs.Push(ConfigureMqttSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMMQTTSENS))
                {
                    breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL))
                {
                    breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case InstallPath:
                breadCrumbs.Push(Final.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// FailoverSynchronize flow: a fixed sequence from Welcome through ConfigureFailoverInstance,
    /// ManagementServiceConfig and InstallPath to Final, with no component selection and no
    /// branching.
    /// </summary>
    private static void Next_FailoverConfigUpdate(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                break;
            // The parentheses make a parenthesized type pattern, which matches the same way as the
            // other cases.
            case (ConfigureFailoverInstance):
                breadCrumbs.Push(ManagementServiceConfig.Instance);
                break;
            case ManagementServiceConfig:
                breadCrumbs.Push(InstallPath.Instance);
                break;
            case InstallPath:
                breadCrumbs.Push(Final.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// Connection string change flow. After DBSQL and the options screen, the user either finishes
    /// at once or first visits the failover instance and active management service screens.
    /// </summary>
    private static void Next_ChangeDbConnString(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(Screens.DBSQL.Instance);
                break;
            case Screens.DBSQL:
                breadCrumbs.Push(ChangeDbConnStringOptions.Instance);
                break;
            case ChangeDbConnStringOptions:
                // UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY reads SQLChangeConnInfoIsLocalInstanceOnly.
                // When it is true, the change stays on the local instance and the wizard ends at
                // Final.
                if (UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY())
                {
                    breadCrumbs.Push(Final.Instance);
                }
                else
                {
                    breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                }

                break;
            case ConfigureFailoverInstance:
                breadCrumbs.Push(ChangeDbConnStringActiveMs.Instance);
                break;
            case ChangeDbConnStringActiveMs:
                breadCrumbs.Push(Final.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// RepairDtd flow: Welcome, DBSQL, then the RepairDtd screen. RepairDtd has no case of its own,
    /// so calling Next from it throws through OnNextUnknownView.
    /// </summary>
    private static void Next_RepairDtd(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(Screens.DBSQL.Instance);
                break;
            case Screens.DBSQL:
                breadCrumbs.Push(RepairDtd.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// CreateBackup flow: Welcome, SelectComponents, DBSQL, ConfigureCloningOptions and
    /// BackupFinal, with no branching. BackupFinal has no case, so Next from it throws.
    /// </summary>
    private static void Next_CreateBackup(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(SelectComponents.Instance);
                break;
            case SelectComponents:
                breadCrumbs.Push(Screens.DBSQL.Instance);
                break;
            case Screens.DBSQL:
                breadCrumbs.Push(ConfigureCloningOptions.Instance);
                break;
            case ConfigureCloningOptions:
                breadCrumbs.Push(BackupFinal.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// UpdateBackup flow: like CreateBackup but without DBSQL, going from SelectComponents straight
    /// to ConfigureCloningOptions.
    /// </summary>
    private static void Next_UpdateBackup(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(SelectComponents.Instance);
                break;
            case SelectComponents:
                breadCrumbs.Push(ConfigureCloningOptions.Instance);
                break;
            case ConfigureCloningOptions:
                breadCrumbs.Push(BackupFinal.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// RestoreBackup flow: cloning options and clone component selection come first. After that,
    /// the database connection, management service, file store, initial user and PA screens are
    /// visited as the restored selection needs, ending at InstallPath and Final. Simulators have no
    /// screens in this flow.
    /// </summary>
    private static void Next_RestoreBackup(BaseInstallForm current)
    {
        switch (current)
        {
            case Welcome:
                breadCrumbs.Push(ConfigureCloningOptions.Instance);
                break;
            case ConfigureCloningOptions:
                breadCrumbs.Push(SelectCloneComponents.Instance);
                break;
            case SelectCloneComponents:
                // DBSQL is needed when SQL backups are restored for the selected instance, or when
                // the database or file store is selected. Otherwise the flow skips to the first
                // selected PA service.
                if (RESTORE_SQL_BACKUPS() || YES(ServiceNamesEnum.SOTICONNECTDATABASE, ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(Screens.DBSQL.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case Screens.DBSQL:
                // Example: restoring SQL backups with only PAREST selected goes DBSQL, then
                // InitialUser because neither the management service nor the file store is
                // selected, then ConfigurePARest, InstallPath and Final.
                if (YES(ServiceNamesEnum.SOTICONNECTMS))
                {
                    breadCrumbs.Push(ManagementServiceConfig.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else
                {
                    breadCrumbs.Push(InitialUser.Instance);
                }

                break;
            case ManagementServiceConfig:
                // In restore, the management service screen goes straight to Certificates2, with
                // no performance profile or Certificates screen before it.
                breadCrumbs.Push(Certificates2.Instance);
                break;
            case Certificates2:
                if (YES(ServiceNamesEnum.SOTICONNECTFSS))
                {
                    breadCrumbs.Push(FileStoreServiceConfig.Instance);
                }
                else if (RESTORE_SQL_BACKUPS())
                {
                    // InitialUser comes after the certificate screens only when SQL backups are
                    // being restored. A restore without them goes on to the PA chain.
                    breadCrumbs.Push(InitialUser.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case FileStoreServiceConfig:
                breadCrumbs.Push(CertificatesFsHttp.Instance);
                break;
            case CertificatesFsHttp:
                // Same rule as after Certificates2: restoring SQL backups puts InitialUser before
                // the PA services.
                if (RESTORE_SQL_BACKUPS())
                {
                    breadCrumbs.Push(InitialUser.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case InitialUser:
                // From InitialUser the restore chain covers only the five PA services, then
                // InstallPath.
                if (YES(ServiceNamesEnum.SOTICONNECTPAREST))
                {
                    breadCrumbs.Push(ConfigurePARest.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePARest:
                // The restore chain stops after PAONVIF. Unlike install and update, no simulator
                // screen follows.
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTT))
                {
                    breadCrumbs.Push(ConfigurePAMqtt.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqtt:
                if (YES(ServiceNamesEnum.SOTICONNECTPAMQTTRPC))
                {
                    breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAMqttRpc:
                if (YES(ServiceNamesEnum.SOTICONNECTPASNMP))
                {
                    breadCrumbs.Push(ConfigurePASnmp.Instance);
                }
                else if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePASnmp:
                if (YES(ServiceNamesEnum.SOTICONNECTPAONVIF))
                {
                    breadCrumbs.Push(ConfigurePAOnvif.Instance);
                }
                else
                {
                    breadCrumbs.Push(InstallPath.Instance);
                }

                break;
            case ConfigurePAOnvif:
                breadCrumbs.Push(InstallPath.Instance);
                break;
            case InstallPath:
                // Restore ends at Final with no Warning check.
                breadCrumbs.Push(Final.Instance);
                break;
            default:
                OnNextUnknownView(current);
                break;
        }
    }

    /// <summary>
    /// Called from the default branch of each mode's switch. The exception leaves Next before
    /// anything is shown or hidden, so the current form stays on screen.
    /// </summary>
    private static void OnNextUnknownView(BaseInstallForm current)
    {
        // The message uses the form's ToString to name the screen that had no route.
        throw new ArgumentException($"Navigation next - unknown view: {current}");
    }

    /// <summary>
    /// True when at least one of the given services has Install set. The check stops at the first
    /// match, and an empty argument list gives false. Each service is looked up in ServiceConfigs
    /// by its indexer.
    /// </summary>
    private static bool YES(params ServiceNamesEnum[] components)
    {
        foreach (var s in components)
        {
            if (BaseInstallForm.InstallerConfigs.ServiceConfigs[s].Install)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True only when component is the one service with Install set. Example: with only the admin
    /// utility installed, ONLY of the admin utility is true; with the admin utility and the
    /// management service installed, it is false. With nothing installed, c is never set and stays
    /// false.
    /// </summary>
    private static bool ONLY(ServiceNamesEnum component)
    {
        var c = false;
        // Each ServiceConfigs entry is split into the service key and its settings, and only
        // entries with Install set are examined.
        foreach ((var s, var installConfig) in BaseInstallForm.InstallerConfigs.ServiceConfigs)
        {
            if (installConfig.Install)
            {
                if (s == component)
                {
                    c = true;
                }
                else
                {
                    // This break is why the order of entries does not matter. Once an unrelated
                    // installed service is seen, a later match of component cannot set c back to
                    // true.
                    c = false;
                    break;
                }
            }
        }

        return c;
    }

    /// <summary>
    /// Same shape as YES but reads InstallAsPartOfCluster. A service can therefore be installed
    /// without being clustered, and it then skips its cluster screens.
    /// </summary>
    private static bool INCLUDEINTOCLUSTER(params ServiceNamesEnum[] components)
    {
        foreach (var s in components)
        {
            if (BaseInstallForm.InstallerConfigs.ServiceConfigs[s].InstallAsPartOfCluster)
            {
                return true;
            }
        }

        return false;
    }

    private static bool UPDATE_MS_FAILOVER_INSTANCE()
    {
        // Counts only the ClusterFailoverMsUpdate scenario, and only when the setup method is an
        // update.
        return BaseInstallForm.InstallerConfigs.SetupMethod.IsUpdate() &&
               BaseInstallForm.InstallerConfigs.MsUpdateScenario == MsUpdateScenario.ClusterFailoverMsUpdate;
    }

    private static bool UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY()
    {
        // Reads the flag set for the connection string change, which decides whether the failover
        // and active management service screens are skipped.
        return BaseInstallForm.InstallerConfigs.SQLChangeConnInfoIsLocalInstanceOnly;
    }

    private static bool FAILOVER_NEED_HTTP_CERT()
    {
        // True when no failover HTTP certificate was provided or a manual certificate was
        // requested. Either way Certificates2 is shown next.
        return BaseInstallForm.FailoverHttpCertIsNotProvided || BaseInstallForm.FailoverManualHttpCertRequested;
    }
    
    private static bool RESTORE_SQL_BACKUPS()
    {
        // Asks the clone package context whether SQL backups are restored for the instance chosen
        // for restore. Restore routing uses the answer to decide whether DBSQL and InitialUser are
        // shown.
        return BaseInstallForm.ClonePackage.Context.IsRestoringSqlBackups(BaseInstallForm.InstallerConfigs.SelectedInstanceToRestore);
    }
}
