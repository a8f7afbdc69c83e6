/*
 * Presents a wizard screen where the user picks which services the installer acts on, using one
 * form instance shared through the static Instance property. Each read of Instance re-applies the
 * description text and the checked, enabled and visible state of every checkbox. These depend on
 * InstallerConfigs.SetupMethod and PreviouslyInstalledComponents. GetServiceToCheckboxMap ties
 * each ServiceNamesEnum value to its checkbox, and the static helpers use it to compare enum names
 * against lists of component name strings. The two core boxes are kept in step by
 * CheckboxClickHandler. Next writes each box's state into InstallerConfigs.ServiceConfigs as an
 * Install flag, then moves to the following screen.
 */
using Serilog;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Dratavo.Connect.Installer.Screens
{
    public partial class SelectComponents : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(SelectComponents));

        /// <summary>
        /// Created once by the Instance getter; the static helpers below all work on this field, so
        /// they rely on Instance having been read first.
        /// </summary>
        private static SelectComponents instance;

        /// <summary>
        /// Used only by FailoverInstall, where these two names are checked and locked.
        /// </summary>
        private static readonly List<string> FailoverInstallationDefaultComponents = new() { ServiceNamesEnum.SOTICONNECTMS.ToString(), ServiceNamesEnum.SOTICONNECTLS.ToString() };

        /// <summary>
        /// Filled by the constructor, which only the Instance getter calls, and only once, so the
        /// list holds one entry per box in groupAll.
        /// </summary>
        private static readonly List<Tuple<CheckBox, bool>> DefaultCheckboxesEnabeledState = new();

        /// <summary>
        /// The two boxes that CheckboxClickHandler and SetCheckboxForUpdate keep checked or
        /// unchecked together.
        /// </summary>
        private List<CheckBox> groupCore;

        private List<CheckBox> groupAll;

        /// <summary>
        /// cbSqlDb is in neither group, so showing, hiding, the at-least-one check and saving never
        /// touch it.
        /// </summary>
        private List<CheckBox> groupNonCore;

        private SelectComponents()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            // Hidden by default; only CreateBackup makes it visible again.
            cbSqlDb.Visible = false;
			groupCore = new List<CheckBox>();
			groupCore.Add(cbMS);
			groupCore.Add(cbLS);
			groupNonCore = new List<CheckBox>();
			groupNonCore.Add(cbFSS);
			groupNonCore.Add(cbPAMqtt);
			groupNonCore.Add(cbPAMqttRpc);
			groupNonCore.Add(cbPARest);
			groupNonCore.Add(cbPASnmp);
			groupNonCore.Add(cbPAOnvif);
			groupNonCore.Add(cbSimHue);
			groupNonCore.Add(cbSimMqtt);
			groupNonCore.Add(cbSimMqttSensor);
			groupNonCore.Add(cbSimGenThermal);
			groupNonCore.Add(cbAdminUtility);
			groupAll = new List<CheckBox>();
			groupAll.AddRange(groupCore);
			groupAll.AddRange(groupNonCore);
			// Must run after groupAll is filled, so the snapshot records each box's Enabled value
			// as left by InitializeComponent.
			SaveDefaultCheckBoxesState();
		}

		/// <summary>
		/// Every read re-runs the mode setup, so returning to this screen discards the user's
		/// changes and re-applies the rules for the current mode. The getter also resets the
		/// base-class flag RootCertificateIsDefined.
		/// </summary>
		internal static SelectComponents Instance
        {
            get
            {
                if (instance == null)
                    instance = new SelectComponents();
                RootCertificateIsDefined = false;
                SetupDescription(instance);
                SetupCheckboxesForInstallationMode();
                return instance;
            }
        }

        /// <summary>
        /// Picks the label text by mode. A plain Install with nothing previously installed, and
        /// FailoverInstall, leave the label text as it already was.
        /// </summary>
        private static void SetupDescription(SelectComponents instance)
        {
            var installMode = InstallerConfigs.SetupMethod;

            if (installMode == InstallMode.Install && PreviouslyInstalledComponents.Any())
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_AppendDescription;
            }
            else if (installMode == InstallMode.UpdateVersion)
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_UpdateVersionDescription;
                // Update is the only mode that can show the warning label.
                DetermineWarningMessage();
            }
            else if (installMode == InstallMode.UpdateConfig)
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_UpdateConfigDescription;
            }
            else if (installMode == InstallMode.Uninstall)
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_UninstallDescription;
            }
            else if (installMode == InstallMode.CreateBackup)
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_BackupDescription;
            }
            else if (installMode == InstallMode.UpdateBackup)
            {
                instance.lblDescription.Text = Properties.Resources.SelectComponents_AppendBackupDescription;
            }
        }

        private static void SetupCheckboxesForInstallationMode()
        {
            // Showing every box first undoes hiding done on an earlier visit, for example by a
            // backup mode; cbSqlDb is then hidden again because groupAll does not include it.
            instance.ShowAllCheckboxes();
            instance.cbSqlDb.Visible = false;
            switch (InstallerConfigs.SetupMethod)
            {
                //fresh install
                case InstallMode.Install:
                    if (PreviouslyInstalledComponents.Any())
                    {
                        // Already-installed components are checked and locked while the rest stay
                        // enabled to be added; ValidateAndSaveChoices later writes the locked ones
                        // as Install=false.
                        CheckBoxes(PreviouslyInstalledComponents);
                        DisableCheckBoxes(PreviouslyInstalledComponents, true);
                    }
                    else
                    {
                        // Fresh install: restores the designer's enabled states, then leaves
                        // simulators enabled but unchecked.
                        RestoreDefaultCheckBoxesState();
                        ConfigSimulatorsForFreshInstall();
                    }
                    ConfigureDeprecatedCheckboxes();
                    break;
                // reconfigure
                case InstallMode.UpdateConfig:
                    CheckBoxes(PreviouslyInstalledComponents);
                    // Only installed components stay editable; deprecated boxes are then unchecked
                    // and disabled.
                    DisableCheckBoxes(PreviouslyInstalledComponents, false, true);
                    ConfigureDeprecatedCheckboxes(true);
                    break;
                // update
                case InstallMode.UpdateVersion:
                    CheckBoxes(PreviouslyInstalledComponents);
                    // Every mapped box is disabled here; the simulator helper and
                    // EnableAndCheckAdminUtilityBox then re-enable the boxes they handle.
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    ConfigSimulatorsForUpdate();
                    ConfigureDeprecatedCheckboxes(keepEnabled: true);
                    EnableAndCheckAdminUtilityBox();
                    break;
                // uninstall
                case InstallMode.Uninstall:
                    // DisableCheckBoxes only changes Enabled and CheckBoxes only changes Checked,
                    // so here the two calls do not depend on each other's order.
                    DisableCheckBoxes(PreviouslyInstalledComponents, false, true);
                    CheckBoxes(PreviouslyInstalledComponents);
                    ConfigSimulatorsForUnInstall();
                    ConfigureDeprecatedCheckboxes(keepEnabled: true);
                    break;
                //Install Failover
                case InstallMode.FailoverInstall:
                    // Checks the default pair plus the admin utility, but locks only the default
                    // pair, so the admin utility can still be unchecked.
                    CheckBoxes(FailoverInstallationDefaultComponents.Append(nameof(ServiceNamesEnum.SOTICONNECTADMINUTILITY)).ToList());
                    DisableCheckBoxes(FailoverInstallationDefaultComponents, true);
                    ConfigureDeprecatedCheckboxes();
                    break;
                case InstallMode.CreateBackup:
                    // Simulators are left out of the checked list; after locking, unchecked boxes
                    // are hidden, so only installed non-simulator components stay visible.
                    CheckBoxes(PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM")).ToList());
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    instance.HideUncheckedCheckboxes();
                    instance.cbSqlDb.Visible = true;
                    instance.cbAdminUtility.Visible = false;
                    instance.cbAdminUtility.Checked = false;
                    break;
                case InstallMode.UpdateBackup:
                    // Same as CreateBackup except cbSqlDb stays hidden.
                    CheckBoxes(PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM")).ToList());
                    DisableCheckBoxes(PreviouslyInstalledComponents, true, true);
                    instance.HideUncheckedCheckboxes();
                    instance.cbAdminUtility.Visible = false;
                    instance.cbAdminUtility.Checked = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        ///     Prevents the event from triggering. C# doesn't allow setting a property without triggering its event.
        /// </summary>
        private void SetCheckedNoEvent(CheckBox cb, bool state)
        {
            // Unhooking stops the assignment from re-entering CheckboxClickHandler, which calls
            // this for every core box, including the one just clicked.
            cb.CheckedChanged -= CheckboxClickHandler;
            cb.Checked = state;
            cb.CheckedChanged += CheckboxClickHandler;
        }

        /// <summary>
        /// Builds a new dictionary on every call with 13 entries; cbSqlDb is not mapped.
        /// </summary>
        private static Dictionary<ServiceNamesEnum, CheckBox> GetServiceToCheckboxMap(SelectComponents form)
        {
            return new Dictionary<ServiceNamesEnum, CheckBox>
            {
                { ServiceNamesEnum.SOTICONNECTMS, form.cbMS },
                { ServiceNamesEnum.SOTICONNECTLS, form.cbLS },
                { ServiceNamesEnum.SOTICONNECTFSS, form.cbFSS },
                { ServiceNamesEnum.SOTICONNECTSIMHUE, form.cbSimHue },
                { ServiceNamesEnum.SOTICONNECTSIMMQTT, form.cbSimMqtt },
                { ServiceNamesEnum.SOTICONNECTSIMMQTTSENS, form.cbSimMqttSensor },
                { ServiceNamesEnum.SOTICONNECTPAMQTT, form.cbPAMqtt },
                { ServiceNamesEnum.SOTICONNECTPAMQTTRPC, form.cbPAMqttRpc },
                { ServiceNamesEnum.SOTICONNECTPAREST, form.cbPARest },
                { ServiceNamesEnum.SOTICONNECTPASNMP, form.cbPASnmp },
                { ServiceNamesEnum.SOTICONNECTPAONVIF, form.cbPAOnvif },
                { ServiceNamesEnum.SOTICONNECTSIMGENTHERMAL, form.cbSimGenThermal },
                { ServiceNamesEnum.SOTICONNECTADMINUTILITY, form.cbAdminUtility }
            };
        }

        private static void CheckBoxes(List<string> installedComponents)
        {
            // Both core boxes follow whether MS is in the list, not each box's own entry: a list
            // of {MS} checks MS and LS, while a list of {LS} leaves both unchecked.
            var defaultBoxesChecked = installedComponents.Contains(ServiceNamesEnum.SOTICONNECTMS.ToString());
            foreach (var (service, cb) in GetServiceToCheckboxMap(instance))
            {
                var state = installedComponents.Contains(service.ToString());
                // Sets the state with the handler unhooked, so the core boxes are not synced again
                // during setup.
                instance.SetCheckboxForUpdate(cb, state, defaultBoxesChecked);
            }
        }

        private static void ConfigSimulatorsForUpdate()
        {
            foreach (var kvp in GetServiceToCheckboxMap(instance))
            {
                // Simulators are found by the name prefix of their enum value.
                if (kvp.Key.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    var installed = PreviouslyInstalledComponents.Contains(kvp.Key.ToString());
                    var checkbox = kvp.Value;
                    if (installed)
                    {
                        checkbox.Enabled = true;
                    }
                    else
                    {
                        checkbox.Enabled = false;
                    }
                    // Unchecked whether or not installed; only an installed simulator stays
                    // enabled, so the user can opt in.
                    checkbox.Checked = false;
                }
            }
        }

        private static void EnableAndCheckAdminUtilityBox()
        {
            var checkboxes = GetServiceToCheckboxMap(instance);
            var adminUtilityCheckbox = checkboxes[ServiceNamesEnum.SOTICONNECTADMINUTILITY];
            // An already-checked box returns early and keeps its Enabled value, which may be false
            // after DisableCheckBoxes locked it as installed.
            if (adminUtilityCheckbox.Checked)
            {
                return;
            }
            else
            {
                adminUtilityCheckbox.Checked = true;
                adminUtilityCheckbox.Enabled = true;
            }
        }


        private static void ConfigSimulatorsForUnInstall()
        {
            foreach (var kvp in GetServiceToCheckboxMap(instance))
            {
                if (kvp.Key.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    var installed = PreviouslyInstalledComponents.Contains(kvp.Key.ToString());
                    var checkbox = kvp.Value;
                    if (installed)
                    {
                        checkbox.Enabled = true;
                        // Installed simulators start checked for removal but stay editable; absent
                        // ones are locked unchecked.
                        checkbox.Checked = true;
                    }
                    else
                    {
                        checkbox.Enabled = false;
                        checkbox.Checked = false;
                    }
                }
            }
        }

        private static void ConfigSimulatorsForFreshInstall()
        {
            foreach (var (service, checkbox) in GetServiceToCheckboxMap(instance))
            {
                if (service.ToString().StartsWith("SOTICONNECTSIM"))
                {
                    checkbox.Enabled = true;
                    checkbox.Checked = false;
                }
            }
        }

        /// <summary>
        /// Each mapped box is first re-enabled, so earlier locks never carry over. For example,
        /// calling with both flags true disables every mapped box, and calling with both false
        /// enables all of them.
        /// </summary>
        private static void DisableCheckBoxes(List<string> installedComponents, bool disableInstalled = false, bool disableUninstalled = false)
        {
            foreach (var (service, cb) in GetServiceToCheckboxMap(instance))
            {
                var state = installedComponents.Contains(service.ToString());
                cb.Enabled = true;
                if (state & disableInstalled)
                {
                    cb.Enabled = false;
                }
                if (!state & disableUninstalled)
                {
                    cb.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Only deprecated services present in the map are handled. A box is hidden when its
        /// component is not installed, disabled unless keepEnabled is set, and unchecked when
        /// forcefullyUncheck is set.
        /// </summary>
        private static void ConfigureDeprecatedCheckboxes(bool forcefullyUncheck = false, bool keepEnabled = false)
        {
            var serviceToCheckBoxMap = GetServiceToCheckboxMap(instance);
            foreach (var deprecatedService in Dratavo.Connect.Installer.Common.Installer.DeprecatedComponents)
            {
                if (serviceToCheckBoxMap.TryGetValue(deprecatedService, out var checkBox))
                {
                    // Hide the checkbox if the component is not installed
                    if (!PreviouslyInstalledComponents.Contains(deprecatedService.ToString()))
                    {
                        checkBox.Visible = false; // Hide only if not installed
                    }

                    // Disable the checkbox if it is not required to stay enabled
                    if (!keepEnabled)
                    {
                        checkBox.Enabled = false;
                    }

                    // Uncheck forcefully if required
                    if (forcefullyUncheck)
                    {
                        checkBox.Checked = false;
                    }
                }
            }
        }

        /// <summary>
        ///     Checks a given CheckBox. However, if that CheckBox is from the core components (MS/LS), and the other core
        ///     components are already installed (parentRunning), the other checkbox must also be checked.
        /// </summary>
        private void SetCheckboxForUpdate(CheckBox cb, bool state, bool parentRunning)
        {
            cb.CheckedChanged -= CheckboxClickHandler;
            // Core boxes ignore their own state and take parentRunning, so both end up the same.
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
        ///     Handler for when a core CheckBox is clicked. Checks and unchecks the other core CheckBox.
        /// </summary>
        private void CheckboxClickHandler(object sender, EventArgs e)
        {
            // The cast relies on the handler being wired only to checkboxes; clicks on non-core
            // boxes change nothing.
            CheckBox clickedBox = (CheckBox)sender;
            if (groupCore.Contains(clickedBox))
            {
                // Copies the clicked box's new state to both core boxes, so a user can never leave
                // one checked and the other not.
                groupCore.ForEach(cb => SetCheckedNoEvent(cb, clickedBox.Checked));
            }
        }

        private void ShowAllCheckboxes()
        {
            foreach (var cb in groupAll)
            {
                cb.Visible = true;
            }
        }

        private void HideUncheckedCheckboxes()
        {
            // Iterates groupAll, so cbSqlDb keeps whatever visibility the caller set.
            foreach (var cb in groupAll.Where(x => !x.Checked))
            {
                cb.Visible = false;
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // At least one mapped box must be checked, except in CreateBackup, where the check is
            // skipped.
            if (groupAll.FindAll(x => x.Checked).Count == 0 && InstallerConfigs.SetupMethod != InstallMode.CreateBackup)
            {
                MessageBox.Show(Properties.Resources.SelectComponents_SelectOne);
                return false;
            }

            try
            {
                var serviceToCheckBoxMap = GetServiceToCheckboxMap(this);
                foreach (var servicekvp in serviceToCheckBoxMap)
                {
                    var state = servicekvp.Value.Checked;
                    if (InstallerConfigs.SetupMethod == InstallMode.Install && PreviouslyInstalledComponents.Any())
                    {
                        // When appending, previously installed components are saved as not to
                        // install. For example, with MS and LS installed and FSS newly checked,
                        // only FSS gets Install=true.
                        state = state && !PreviouslyInstalledComponents.Contains(servicekvp.Key.ToString());
                    }
                    InstallerConfigs.ServiceConfigs[servicekvp.Key].Install = state;
                }
            }
            catch (Exception e)
            {
                // Any failure while writing the flags is logged and rethrown, so BtnNext_Click
                // does not navigate.
                Log.Error(e, "selecting services to install, InstallerConfigs maybe outdated");
                throw;
            }
            // Cleared on each successful save, before Next proceeds.
            DatabaseAlreadyDefined = false;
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

            // Stays on this screen when validation fails.
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Exits only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        #region form mouse movement override

        /// <summary>
        /// The form has no border, so these handlers pass mouse events to the base drag helpers
        /// that move the window.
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

        #region DefaultCheckboxesEnabeledState

        private void SaveDefaultCheckBoxesState()
        {
            foreach (var cb in groupAll)
            {

                // Stores the box together with its Enabled value at construction time.
                DefaultCheckboxesEnabeledState.Add(new Tuple<CheckBox, bool>(cb, cb.Enabled));
            }
        }

        private static void RestoreDefaultCheckBoxesState()
        {
            foreach (var cb in DefaultCheckboxesEnabeledState)
            {
                cb.Item1.Enabled = cb.Item2;
                // Boxes whose default is disabled are also unchecked, so they cannot be saved as
                // selected.
                if (!cb.Item1.Enabled) cb.Item1.Checked = false;
            }

        }
        #endregion
        private static void DetermineWarningMessage()
        {
            // Shows the warning when any of these three components is installed. Nothing in this
            // class sets Visible back to false, so once shown it stays visible for later visits to
            // the screen.
            if (PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTPRINT.ToString()) ||
            PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTRPCZEBRA.ToString()) ||
            PreviouslyInstalledComponents.Contains(ServiceNamesEnum.SOTICONNECTSIMMQTTRFID.ToString()))
            {
                instance.warningMessage.Visible = true;
                instance.warningMessage.Text = "MQTT Printer, MQTT RPC and MQTT RFID will be uninstalled and the new MQTT Simulator will need to be installed manually";
            }
        }
    }
}
