/*
 * Drives the installer wizard's page flow. It keeps a stack of visited forms whose top is the form
 * on screen, and picks the next form from three things: the chosen setup mode, the current form
 * and the components selected in the shared installer configuration. Next saves the leaving form's
 * state, dispatches on BaseInstallForm.InstallerConfigs.SetupMethod to one routing method per
 * mode, then loads and shows whatever is now on top of the stack; Back pops one entry and shows
 * the form beneath. Each mode's routing method pushes exactly one form, or throws
 * ArgumentException for a form it does not know; Install and FailoverInstall first try a shared
 * route table. Small predicates such as YES, ONLY and INCLUDEINTOCLUSTER read the per-service
 * flags that choose each branch, and the leaving form is hidden on a background task after a short
 * delay, once its successor is visible.
 */
namespace Dratavo.IoT.Installer
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;

    using Serilog;

    using Dratavo.IoT.Common.Installer;
    using Dratavo.IoT.Common.Logging;
    using Dratavo.IoT.Installer.Common;
    using Dratavo.IoT.Installer.Screens;

    using static Dratavo.IoT.Common.Installer.ServiceNamesEnum;
    using static Dratavo.IoT.Installer.Common.InstallModeExtensions;
    using static Dratavo.IoT.Installer.Common.Services.Clusterization.MsUpdateScenario;

    /// <summary>
    /// Holds the only navigation stack; a form shown without going through Next, Next_AndBackOnly
    /// or Back is not recorded there, so Back cannot return to it.
    /// </summary>
    internal static class Navigation
    {
        /// <summary>
        /// Milliseconds the background task sleeps before hiding the form being left, so the
        /// incoming form is shown first and the two overlap briefly instead of leaving a moment
        /// with no window.
        /// </summary>
        private const int FORMSWITCHDELAY = 50;

        private static readonly ILogger Log = new LazyLogger(typeof(Navigation));

        /// <summary>
        /// Visited forms, oldest at the bottom. It starts with only Welcome.Instance, which no
        /// routing method ever pushes, so Welcome stays at the bottom unless Back pops it. Entries
        /// are each form's static Instance, so a form pushed twice would be the same object on the
        /// stack twice, not a new one.
        /// </summary>
        private static Stack<BaseInstallForm> breadCrumbs = new(new BaseInstallForm[] { Welcome.Instance });

        /// <summary>
        /// Advances the wizard from current in a fixed order: save current's state, let the mode's
        /// routing method push the successor, load and show the new top, and only then hide
        /// current. Routing reads only current's type, not the stack, so callers should pass the
        /// form that is on top. If the routing method throws for an unknown form, the stack is
        /// unchanged and nothing is shown or hidden, but current's state has already been saved.
        /// </summary>
        internal static void Next(BaseInstallForm current)
        {
            // Runs before routing so that choices made on this form, if SaveUIState writes them to
            // the shared configuration, are already visible to the YES, ONLY and other checks the
            // routing methods make.
            current.SaveUIState();

            // One routing method per setup mode; a mode not listed here pushes nothing, so the
            // Peek below returns the form that was already on top.
            switch (BaseInstallForm.InstallerConfigs.SetupMethod)
            {
                case InstallMode.Install:
                    Next_Install(current);
                    break;
                case InstallMode.UnInstall:
                    Next_UnInstall(current);
                    break;
                case InstallMode.Update:
                // Update and FactoryReset share one route table.
                case InstallMode.FactoryReset:
                    Next_Update(current);
                    break;
                case InstallMode.FailoverInstall:
                    Next_FailoverInstall(current);
                    break;
                case InstallMode.FailoverConfigUpdate:
                    Next_FailoverConfigUpdate(current);
                    break;
                case InstallMode.ChangeDbConnString:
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

            // Peek rather than a kept reference: whichever branch ran, the form to display is now
            // the top of the stack. Its saved state is restored before Show so the form appears
            // already filled in.
            breadCrumbs.Peek().LoadUIState();

            breadCrumbs.Peek().Show();

            // Duplicating a little to make sure all is hidden and all is shown
            Task.Factory.StartNew(() =>
                                  {
                                      // The sleep runs on a background task, so Next returns at
                                      // once while the successor shown above gets FORMSWITCHDELAY
                                      // (50 ms) to appear before current disappears.
                                      System.Threading.Thread.Sleep(FORMSWITCHDELAY);
                                      // Hide is not called directly from the background task but
                                      // passed to current.Invoke, which runs it on the thread
                                      // current is bound to.
                                      current.Invoke(new System.Action(() => current.Hide()));
                                  }
            );
        }

        /// <summary>
        /// Shows next and records it on the stack without consulting any route table, so the caller
        /// chooses the successor. Back from next then pops it and returns to current, exactly as
        /// after Next.
        /// </summary>
        internal static void Next_AndBackOnly(BaseInstallForm current, BaseInstallForm next)
        {
            current.SaveUIState();
            next.LoadUIState();
            next.Show();
            // Pushing makes next the top, which is what Back pops and what the Peek calls in a
            // later Back rely on.
            breadCrumbs.Push(next);

            // Duplicating a little to make sure all is hidden and all is shown
            Task.Factory.StartNew(() =>
                                  {
                                      System.Threading.Thread.Sleep(FORMSWITCHDELAY);
                                      current.Invoke(new System.Action(() => current.Hide()));
                                  }
            );
        }

        /// <summary>
        /// Returns to the previous form. Precondition: current is on top and at least two entries
        /// are on the stack. Pop removes whatever is on top without checking that it is current,
        /// and if only Welcome is left, Pop empties the stack and the Peek that follows throws
        /// InvalidOperationException.
        /// </summary>
        internal static void Back(BaseInstallForm current)
        {
            current.SaveUIState();

            breadCrumbs.Pop();
            // The form under the popped one is the form that led here, so its state is reloaded
            // before it is shown again. Current's own state was saved above, so moving forward to
            // it later restores it through LoadUIState in Next.
            breadCrumbs.Peek().LoadUIState();

            breadCrumbs.Peek().Show();

            // Duplicating a little to make sure all is hidden and all is shown
            Task.Factory.StartNew(() =>
                                  {
                                      // Same delayed Hide through Invoke as in Next, so the
                                      // previous form is visible before current goes away.
                                      System.Threading.Thread.Sleep(FORMSWITCHDELAY);
                                      current.Invoke(new System.Action(() => current.Hide()));
                                  }
            );
        }

        /// <summary>
        /// Route table for a fresh install; pages for the file store, adapters and simulators are
        /// routed by Next_CommonForInstallAndFailoverInstall, and the switch below only sees forms
        /// that method did not recognise. Worked route for a custom install of Management_Service
        /// and FileStore_Service on a machine with nothing installed and no adapter or simulator
        /// selected: Welcome, TypicalOrCustom, SelectComponents, ManagementServiceConfig,
        /// Certificates, Certificates2, FileStoreServiceConfig, CertificatesFsHttp, InstallPath,
        /// DBSQL, InitialUser, then Warning or Final.
        /// </summary>
        private static void Next_Install(BaseInstallForm current)
        {
            // The shared table is tried first, so a case there for a form also listed below would
            // take precedence; it returns true only after it has pushed a successor.
            if (Next_CommonForInstallAndFailoverInstall(current))
            {
                return;
            }

            switch (current)
            {
                // An existing installation skips the typical-or-custom choice and goes straight to
                // component selection.
                case Welcome:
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
                    // A typical install skips SelectComponents and the Certificates pages and
                    // jumps to the page of the first selected service, in the fixed order
                    // Management_Service, FileStore_Service, PA_REST, PA_MQTT, PA_MQTT_RPC,
                    // PA_SNMP, PA_ONVIF, then the three simulators; later pages continue down the
                    // same order. Example: with PA_SNMP and Device_Sim_MQTT selected, the route
                    // goes TypicalOrCustom, ConfigurePASnmp, ConfigureMqttSim, InstallPath, then
                    // Warning or Final.
                    if (BaseInstallForm.IsTypicalInstall)
                    {
                        if (YES(Management_Service))
                        {
                            breadCrumbs.Push(ManagementServiceConfig.Instance);
                        }
                        else if (YES(FileStore_Service))
                        {
                            // With FileStore_Service as the first selection, DBSQL comes next, as
                            // it does after Certificates; from DBSQL, without Management_Service,
                            // the route goes on to FileStoreServiceConfig.
                            breadCrumbs.Push(DBSQL.Instance);
                        }
                        else if (YES(PA_REST))
                        {
                            breadCrumbs.Push(ConfigurePARest.Instance);
                        }
                        else if (YES(PA_MQTT))
                        {
                            breadCrumbs.Push(ConfigurePAMqtt.Instance);
                        }
                        else if (YES(PA_MQTT_RPC))
                        {
                            breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                        }
                        else if (YES(PA_SNMP))
                        {
                            breadCrumbs.Push(ConfigurePASnmp.Instance);
                        }
                        else if (YES(PA_ONVIF))
                        {
                            breadCrumbs.Push(ConfigurePAOnvif.Instance);
                        }
                        else if (YES(Device_Sim_MQTT))
                        {
                            breadCrumbs.Push(ConfigureMqttSim.Instance);
                        }
                        else if (YES(Device_Sim_MQTT_Sensor))
                        {
                            breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                        }
                        else if (YES(Device_Sim_Generic_Thermal))
                        {
                            breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                        }
                        else if (YES(CoreExtension))
                        {
                            // CoreExtension and the case with nothing selected both lead to
                            // InstallPath.
                            breadCrumbs.Push(InstallPath.Instance);
                        }
                        else
                        {
                            breadCrumbs.Push(InstallPath.Instance);
                        }
                    }
                    else
                    {
                        // A custom install lets the user pick components before any configuration
                        // page.
                        breadCrumbs.Push(SelectComponents.Instance);
                    }

                    break;
                case SelectComponents:
                    // YES with several arguments is true when any one of them is selected.
                    // Management_Service gets its own configuration page first, and any other
                    // listed service goes to Certificates. With none of the listed services
                    // selected, for example only CoreExtension, all certificate pages are skipped
                    // and the route goes to InstallPath.
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(ManagementServiceConfig.Instance);
                    }
                    else if (YES(FileStore_Service, PA_REST, PA_MQTT, PA_MQTT_RPC, PA_SNMP, PA_ONVIF, Device_Sim_MQTT, Device_Sim_MQTT_Sensor, Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(Certificates.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ManagementServiceConfig:
                    breadCrumbs.Push(Certificates.Instance);
                    break;
                case Certificates:
                    // Management_Service needs a second certificate page. Without it, the route
                    // takes the first selected service in the fixed order, and FileStore_Service
                    // goes to DBSQL rather than to its own configuration page.
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(Certificates2.Instance);
                    }
                    else if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(DBSQL.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case Certificates2:
                    // In this mode only reached with Management_Service selected.
                    // FileStore_Service goes to FileStoreServiceConfig here because DBSQL will be
                    // visited later, from InstallPath.
                    if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case InstallPath:
                    // With Management_Service, the database page comes after the install path and
                    // then leads to InitialUser. Otherwise the Warning page appears only when
                    // Warning.Instance.ShouldWarnUser() returns true at this moment.
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(DBSQL.Instance);
                    }
                    else if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }

                    break;
                case DBSQL:
                    // DBSQL is reached either from InstallPath with Management_Service, or earlier
                    // when FileStore_Service leads. Example: a typical install of
                    // FileStore_Service alone goes TypicalOrCustom, DBSQL, FileStoreServiceConfig,
                    // CertificatesFsHttp, InstallPath, then Warning or Final, so DBSQL is not
                    // visited twice.
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(InitialUser.Instance);
                    }
                    else if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }

                    break;
                case InitialUser:
                    if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }

                    break;
                case Warning:
                    // Warning always leads to Final; it is pushed only when ShouldWarnUser
                    // returned true as the previous page was left.
                    breadCrumbs.Push(Final.Instance);
                    break;
                default:
                    // Any other form, Final included, has no successor in this mode and raises an
                    // ArgumentException.
                    OnNextUnknownView(current);
                    break;
            }
        }

        /// <summary>
        /// Route table shared by Install and FailoverInstall for the pages of the file-store
        /// service, the protocol adapters and the simulators. Returns true when it recognised
        /// current and pushed its successor, or false with the stack untouched, so the caller can
        /// route the form itself. Each case continues down the fixed order PA_REST, PA_MQTT,
        /// PA_MQTT_RPC, PA_SNMP, PA_ONVIF, Device_Sim_MQTT, Device_Sim_MQTT_Sensor,
        /// Device_Sim_Generic_Thermal, starting after the current page, and falls back to
        /// InstallPath when none is left.
        /// </summary>
        private static bool Next_CommonForInstallAndFailoverInstall(BaseInstallForm current)
        {
            // Starts as true and only the default case clears it, so every listed case counts as
            // handled.
            bool result = true;

            switch (current)
            {
                case FileStoreServiceConfig:
                    // The file-store configuration page is always followed by its own HTTP
                    // certificate page.
                    breadCrumbs.Push(CertificatesFsHttp.Instance);
                    break;
                case CertificatesFsHttp:
                    // After the file-store certificates, the first selected adapter or simulator
                    // comes next; with none, InstallPath.
                    if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePARest:
                    // When PA_REST is to join a cluster, two extra pages,
                    // ConfigurePARestClusterSelectPA and then ConfigurePARestClusterFinal, come
                    // before the remaining adapters; the later adapters are not checked until
                    // ConfigurePARestClusterFinal is left.
                    if (INCLUDEINTOCLUSTER(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARestClusterSelectPA.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePARestClusterSelectPA:
                    // The REST cluster has a second page before the chain resumes, unlike the MQTT
                    // cluster branches.
                    breadCrumbs.Push(ConfigurePARestClusterFinal.Instance);
                    break;
                case ConfigurePARestClusterFinal:
                    // Resumes the order after PA_REST, so ConfigurePARest is not revisited.
                    // Example: with PA_REST clustered and PA_ONVIF selected, the route is
                    // ConfigurePARest, ConfigurePARestClusterSelectPA,
                    // ConfigurePARestClusterFinal, ConfigurePAOnvif, then InstallPath unless a
                    // simulator is also selected.
                    if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqtt:
                    // A clustered MQTT adapter adds just one page, ConfigurePAMqttClusterSelectPA,
                    // before the chain resumes at PA_MQTT_RPC.
                    if (INCLUDEINTOCLUSTER(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqttClusterSelectPA.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqttClusterSelectPA:
                    // Same continuation as the non-cluster branch of ConfigurePAMqtt.
                    if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqttRpc:
                    // A clustered MQTT RPC adapter likewise adds one page,
                    // ConfigurePAMqttRpcClusterSelectPA.
                    if (INCLUDEINTOCLUSTER(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpcClusterSelectPA.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqttRpcClusterSelectPA:
                    // Resumes at PA_SNMP; SNMP and ONVIF have no cluster pages in this table.
                    if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                // From each page only later entries of the order are checked, so an earlier
                // adapter has no effect on the route from here on.
                case ConfigurePASnmp:
                    if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAOnvif:
                    if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                // Simulators follow all adapters in the order.
                case ConfigureMqttSim:
                    if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigureMqttSensorSim:
                    if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigureGenericThermalSim:
                    // The last entry in the order always leads to InstallPath.
                    breadCrumbs.Push(InstallPath.Instance);
                    break;
                default:
                    // A page this table does not route; the caller's own switch handles it or
                    // throws.
                    result = false;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Route for uninstall: Welcome, SelectComponents, then DBSQL only when Management_Service
        /// or FileStore_Service is selected, then cleanup options when they apply, and Final.
        /// Example: removing only PA_REST goes Welcome, SelectComponents, Final.
        /// </summary>
        private static void Next_UnInstall(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(SelectComponents.Instance);
                    break;
                case SelectComponents:
                    if (YES(Management_Service, FileStore_Service))
                    {
                        breadCrumbs.Push(DBSQL.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }

                    break;
                case DBSQL:
                    // Cleanup options are offered for Management_Service in every case, and for
                    // FileStore_Service only when BaseInstallForm.CanDoFsCleanup is true.
                    // FileStore_Service without that flag and without Management_Service leads
                    // from the database page straight to Final.
                    if (YES(Management_Service) || (YES(FileStore_Service) && BaseInstallForm.CanDoFsCleanup))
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
        /// Route for Update and FactoryReset. It does not use the shared table, so ConfigurePARest,
        /// ConfigurePAMqtt and ConfigurePAMqttRpc have no cluster branches here. The database page
        /// comes right after component selection when Management_Service or FileStore_Service is
        /// involved. Example for an ordinary update of Management_Service alone: Welcome,
        /// SelectComponents, DBSQL, ManagementServiceConfig, Certificates, Certificates2,
        /// InstallPath, then Warning or Final.
        /// </summary>
        private static void Next_Update(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(SelectComponents.Instance);
                    break;
                case SelectComponents:
                    // ONLY(CoreExtension) is true when CoreExtension is the single selected
                    // service; that case needs no certificate pages. Any other selection without
                    // Management_Service or FileStore_Service starts at Certificates.
                    if (YES(Management_Service, FileStore_Service))
                    {
                        breadCrumbs.Push(DBSQL.Instance);
                    }
                    else if (ONLY(CoreExtension))
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Certificates.Instance);
                    }

                    break;
                case ManagementServiceConfig:
                    // When the update targets a failover instance, the Certificates page is
                    // skipped: Certificates2 is shown only if FAILOVER_NEED_HTTP_CERT() is true,
                    // and otherwise the route jumps to the first selected service's page in the
                    // fixed order.
                    if (UPDATE_MS_FAILOVER_INSTANCE())
                    {
                        if (FAILOVER_NEED_HTTP_CERT())
                        {
                            breadCrumbs.Push(Certificates2.Instance);
                        }
                        else if (YES(FileStore_Service))
                        {
                            breadCrumbs.Push(FileStoreServiceConfig.Instance);
                        }
                        else if (YES(PA_REST))
                        {
                            breadCrumbs.Push(ConfigurePARest.Instance);
                        }
                        else if (YES(PA_MQTT))
                        {
                            breadCrumbs.Push(ConfigurePAMqtt.Instance);
                        }
                        else if (YES(PA_MQTT_RPC))
                        {
                            breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                        }
                        else if (YES(PA_SNMP))
                        {
                            breadCrumbs.Push(ConfigurePASnmp.Instance);
                        }
                        else if (YES(PA_ONVIF))
                        {
                            breadCrumbs.Push(ConfigurePAOnvif.Instance);
                        }
                        else if (YES(Device_Sim_MQTT))
                        {
                            breadCrumbs.Push(ConfigureMqttSim.Instance);
                        }
                        else if (YES(Device_Sim_MQTT_Sensor))
                        {
                            breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                        }
                        else if (YES(Device_Sim_Generic_Thermal))
                        {
                            breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                        }
                        else
                        {
                            breadCrumbs.Push(InstallPath.Instance);
                        }
                    }
                    else
                    {
                        // An ordinary update continues with the general certificate page.
                        breadCrumbs.Push(Certificates.Instance);
                    }

                    break;
                case Certificates:
                    // FileStore_Service goes straight to FileStoreServiceConfig here, since in
                    // this mode DBSQL was already visited after SelectComponents.
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(Certificates2.Instance);
                    }
                    else if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case Certificates2:
                    if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                // FileStoreServiceConfig and CertificatesFsHttp route as in the shared table,
                // repeated here because this mode does not call it.
                case FileStoreServiceConfig:
                    breadCrumbs.Push(CertificatesFsHttp.Instance);
                    break;
                case CertificatesFsHttp:
                    if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePARest:
                    // No INCLUDEINTOCLUSTER check in this mode, so the next adapter follows
                    // directly.
                    if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqtt:
                    if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqttRpc:
                    if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePASnmp:
                    if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAOnvif:
                    if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigureMqttSim:
                    if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigureMqttSensorSim:
                    if (YES(Device_Sim_Generic_Thermal))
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
                    // InstallPath is the last configuration page in this mode, since DBSQL came
                    // early.
                    if (Warning.Instance.ShouldWarnUser())
                    {
                        breadCrumbs.Push(Warning.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(Final.Instance);
                    }

                    break;
                case Warning:
                    breadCrumbs.Push(Final.Instance);
                    break;
                case DBSQL:
                    // Management_Service continues to ManagementServiceConfig, with
                    // ConfigureFailoverInstance inserted first for a failover-instance update.
                    // FileStore_Service without Management_Service goes to Certificates, and from
                    // there to FileStoreServiceConfig.
                    if (YES(Management_Service))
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
                        breadCrumbs.Push(Certificates.Instance);
                    }

                    break;
                case ConfigureFailoverInstance:
                    // After the failover settings the ManagementServiceConfig case applies, and
                    // with the scenario unchanged it skips Certificates.
                    breadCrumbs.Push(ManagementServiceConfig.Instance);
                    break;
                default:
                    OnNextUnknownView(current);
                    break;
            }
        }

        /// <summary>
        /// Route for adding a failover instance. Pages for the file store, adapters and simulators
        /// come from the shared table, including its cluster branches, and this switch covers the
        /// rest. Example with only Management_Service, where an HTTP certificate is provided and
        /// none is requested manually: Welcome, SelectComponents, ConfigureFailoverInstance,
        /// ManagementServiceConfig, InstallPath, Final.
        /// </summary>
        private static void Next_FailoverInstall(BaseInstallForm current)
        {
            // Shared table first, as in Next_Install; only Welcome, SelectComponents, the failover
            // and Management Service pages, Certificates2 and InstallPath reach the switch below.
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
                    // Whatever components were chosen, the failover settings come next.
                    breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                    break;
                case ConfigureFailoverInstance:
                    breadCrumbs.Push(ManagementServiceConfig.Instance);
                    break;
                case ManagementServiceConfig:
                    // Certificates2 appears only when FAILOVER_NEED_HTTP_CERT() holds; the general
                    // Certificates page is never part of this route.
                    if (FAILOVER_NEED_HTTP_CERT())
                    {
                        breadCrumbs.Push(Certificates2.Instance);
                    }
                    else if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case Certificates2:
                    if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else if (YES(Device_Sim_MQTT))
                    {
                        breadCrumbs.Push(ConfigureMqttSim.Instance);
                    }
                    else if (YES(Device_Sim_MQTT_Sensor))
                    {
                        breadCrumbs.Push(ConfigureMqttSensorSim.Instance);
                    }
                    else if (YES(Device_Sim_Generic_Thermal))
                    {
                        breadCrumbs.Push(ConfigureGenericThermalSim.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case InstallPath:
                    // No DBSQL, InitialUser or Warning page in this mode; InstallPath goes
                    // straight to Final.
                    breadCrumbs.Push(Final.Instance);
                    break;
                default:
                    OnNextUnknownView(current);
                    break;
            }
        }

        /// <summary>
        /// Fixed route with no component or flag checks: Welcome, ConfigureFailoverInstance,
        /// ManagementServiceConfig, InstallPath, Final.
        /// </summary>
        private static void Next_FailoverConfigUpdate(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(ConfigureFailoverInstance.Instance);
                    break;
                case ConfigureFailoverInstance:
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
        /// Route for changing the database connection string. After DBSQL and
        /// ChangeDbConnStringOptions, the route ends at Final when
        /// UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY() is true; otherwise ConfigureFailoverInstance and
        /// ChangeDbConnStringActiveMs come before Final.
        /// </summary>
        private static void Next_ChangeDbConnString(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(DBSQL.Instance);
                    break;
                case DBSQL:
                    breadCrumbs.Push(ChangeDbConnStringOptions.Instance);
                    break;
                case ChangeDbConnStringOptions:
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
                    // Only reached when UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY() was false on the
                    // options page.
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
        /// Two-step route: Welcome, DBSQL, RepairDtd. RepairDtd has no successor here, so calling
        /// Next from it raises the ArgumentException in OnNextUnknownView.
        /// </summary>
        private static void Next_RepairDtd(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(DBSQL.Instance);
                    break;
                case DBSQL:
                    breadCrumbs.Push(RepairDtd.Instance);
                    break;
                default:
                    OnNextUnknownView(current);
                    break;
            }
        }

        /// <summary>
        /// Backup creation runs Welcome, SelectComponents, DBSQL, ConfigureCloningOptions,
        /// BackupFinal, with no branches.
        /// </summary>
        private static void Next_CreateBackup(BaseInstallForm current)
        {
            switch (current)
            {
                case Welcome:
                    breadCrumbs.Push(SelectComponents.Instance);
                    break;
                case SelectComponents:
                    breadCrumbs.Push(DBSQL.Instance);
                    break;
                case DBSQL:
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
        /// Backup update runs the same steps without DBSQL.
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
        /// Route for restoring a backup: cloning options and component choice come first. The
        /// adapter chain in this mode stops at PA_ONVIF, so simulator pages never appear, and
        /// InstallPath leads straight to Final. Example with Management_Service and
        /// FileStore_Service selected and SQL backups being restored: Welcome,
        /// ConfigureCloningOptions, SelectCloneComponents, DBSQL, ManagementServiceConfig,
        /// Certificates2, FileStoreServiceConfig, CertificatesFsHttp, InitialUser, then any
        /// selected adapters, InstallPath, Final.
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
                    // RESTORE_SQL_BACKUPS() is checked first, so restoring SQL backups shows DBSQL
                    // even when neither Management_Service nor FileStore_Service is selected.
                    if (RESTORE_SQL_BACKUPS() || YES(Management_Service, FileStore_Service))
                    {
                        breadCrumbs.Push(DBSQL.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case DBSQL:
                    if (YES(Management_Service))
                    {
                        breadCrumbs.Push(ManagementServiceConfig.Instance);
                    }
                    else if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else
                    {
                        // Neither service is selected in this branch, so DBSQL was shown only
                        // because SQL backups are being restored, and InitialUser follows.
                        breadCrumbs.Push(InitialUser.Instance);
                    }

                    break;
                case ManagementServiceConfig:
                    // In this mode ManagementServiceConfig is always followed by Certificates2,
                    // with no FAILOVER_NEED_HTTP_CERT check.
                    breadCrumbs.Push(Certificates2.Instance);
                    break;
                case Certificates2:
                    if (YES(FileStore_Service))
                    {
                        breadCrumbs.Push(FileStoreServiceConfig.Instance);
                    }
                    else if (RESTORE_SQL_BACKUPS())
                    {
                        // When SQL backups are being restored, InitialUser comes before the
                        // adapter pages; otherwise it is skipped.
                        breadCrumbs.Push(InitialUser.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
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
                    // Same InitialUser check as after Certificates2, since this page ends the
                    // file-store branch.
                    if (RESTORE_SQL_BACKUPS())
                    {
                        breadCrumbs.Push(InitialUser.Instance);
                    }
                    else if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case InitialUser:
                    // From here the route is the adapter chain PA_REST, PA_MQTT, PA_MQTT_RPC,
                    // PA_SNMP, PA_ONVIF, then InstallPath.
                    if (YES(PA_REST))
                    {
                        breadCrumbs.Push(ConfigurePARest.Instance);
                    }
                    else if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePARest:
                    if (YES(PA_MQTT))
                    {
                        breadCrumbs.Push(ConfigurePAMqtt.Instance);
                    }
                    else if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqtt:
                    if (YES(PA_MQTT_RPC))
                    {
                        breadCrumbs.Push(ConfigurePAMqttRpc.Instance);
                    }
                    else if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePAMqttRpc:
                    if (YES(PA_SNMP))
                    {
                        breadCrumbs.Push(ConfigurePASnmp.Instance);
                    }
                    else if (YES(PA_ONVIF))
                    {
                        breadCrumbs.Push(ConfigurePAOnvif.Instance);
                    }
                    else
                    {
                        breadCrumbs.Push(InstallPath.Instance);
                    }

                    break;
                case ConfigurePASnmp:
                    if (YES(PA_ONVIF))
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
                    // The restore ends at Final without a Warning check.
                    breadCrumbs.Push(Final.Instance);
                    break;
                default:
                    OnNextUnknownView(current);
                    break;
            }
        }

        /// <summary>
        /// Throws ArgumentException containing current's ToString() result. It runs before any
        /// push, so the stack keeps its old top, and the exception leaves Next before LoadUIState,
        /// Show or the delayed Hide run.
        /// </summary>
        private static void OnNextUnknownView(BaseInstallForm current) => throw new System.ArgumentException($"Navigation next - unknown view: {current}");

        /// <summary>
        /// True when at least one of components has Install set in the shared ServiceConfigs.
        /// Arguments are checked in order and the loop stops at the first hit; with no arguments it
        /// returns false. Example: YES(Management_Service, FileStore_Service) with only
        /// FileStore_Service selected returns true on the second check.
        /// </summary>
        private static bool YES(params ServiceNamesEnum[] components)
        {
            foreach (ServiceNamesEnum s in components)
            {
                if (BaseInstallForm.InstallerConfigs.ServiceConfigs[s].Install)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only when at least one service is marked for install and every such service is
        /// component. It walks all entries of ServiceConfigs: an installed match sets result, and
        /// any installed non-match clears it and stops. Examples: only CoreExtension selected gives
        /// true; CoreExtension plus PA_REST gives false whichever is met first; nothing selected
        /// gives false.
        /// </summary>
        private static bool ONLY(ServiceNamesEnum component)
        {
            bool result = false;

            foreach ((ServiceNamesEnum s, ServiceConfig service) in BaseInstallForm.InstallerConfigs.ServiceConfigs)
            {
                if (service.Install)
                {
                    if (s == component)
                    {
                        result = true;
                    }
                    else
                    {
                        result = false;
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Same any-of logic as YES, but over InstallAsPartOfCluster; the routing passes one
        /// adapter at a time to decide whether its cluster pages follow its configuration page.
        /// </summary>
        private static bool INCLUDEINTOCLUSTER(params ServiceNamesEnum[] components)
        {
            foreach (ServiceNamesEnum s in components)
            {
                if (BaseInstallForm.InstallerConfigs.ServiceConfigs[s].InstallAsPartOfCluster)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True for an update setup method whose Management Service scenario is FailoverInstall.
        /// The unqualified FailoverInstall is the MsUpdateScenario member brought in by the using
        /// static directive, not InstallMode.FailoverInstall.
        /// </summary>
        private static bool UPDATE_MS_FAILOVER_INSTANCE() => BaseInstallForm.InstallerConfigs.SetupMethod.IsUpdate() && BaseInstallForm.InstallerConfigs.MsUpdateScenario == FailoverInstall;

        /// <summary>
        /// Reads the connection-string option stored in the configuration; true ends the
        /// connection-string route at Final right after the options page.
        /// </summary>
        private static bool UPDATE_CONNSTR_FOR_LOCAL_MS_ONLY() => BaseInstallForm.InstallerConfigs.SQLChangeConnInfoIsLocalInstanceOnly;

        /// <summary>
        /// True when no failover HTTP certificate is provided or the user asked to set one
        /// manually; either way Certificates2 is shown.
        /// </summary>
        private static bool FAILOVER_NEED_HTTP_CERT() => BaseInstallForm.FailoverHttpCertIsNotProvided || BaseInstallForm.FailoverManualHttpCertRequested;

        /// <summary>
        /// Asks the loaded clone package whether the instance selected for restore has SQL backups
        /// to restore. It is evaluated on every call, so it follows the current
        /// SelectedInstanceToRestore.
        /// </summary>
        private static bool RESTORE_SQL_BACKUPS() => BaseInstallForm.ClonePackage.Context.IsRestoringSqlBackups(BaseInstallForm.InstallerConfigs.SelectedInstanceToRestore);
    }
}
