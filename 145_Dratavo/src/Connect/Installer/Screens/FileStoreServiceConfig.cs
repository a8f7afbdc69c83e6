/*
 * Collects settings for the service keyed SOTICONNECTFSS (host, secured and unsecured ports,
 * content root folder), plus the instance FQDN and log service host and port, and writes them into
 * InstallerConfigs when Next is pressed. One form is created lazily and reused. Every read of
 * Instance reloads fields from the stored overrides and enables or locks controls based on
 * FsHostNamesFoundInMsDb. Text handlers strip non-digits from ports, copy the secured host into
 * the unsecured host box and refresh a loopback warning. ValidateAndSaveChoices must return true
 * before Navigation.Next runs.
 */
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Common.LocalSettings;
using Dratavo.Connect.Common.Settings;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
namespace Dratavo.Connect.Installer.Screens
{
    public partial class FileStoreServiceConfig : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(FileStoreServiceConfig));
        /// <summary>
        /// Holds the single reused form; it is assigned on the first read of Instance, so the
        /// null-forgiving initializer is never seen by callers.
        /// </summary>
        private static FileStoreServiceConfig instance = null!;
        private FileStoreServiceConfig()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }
        internal static FileStoreServiceConfig Instance
        {
            get
            {
                // Only the first read sets the default content path, the log service port and the
                // log service host; later reads keep whatever those boxes hold.
                if (instance == null)
                {
                    instance = new FileStoreServiceConfig();
                    instance.lblWarning.Text = "";
                    instance.lblWarning.ForeColor = ColorError;
                    instance.txtContentPath.Text = Path.Combine(Dratavo.Connect.Common.LocalSettings.Paths.GetPathConnect(), "FileStore");
                    instance.txtLSport.Text = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTLS].ConfigInDbOverrides["ls_listen_port"];
                    if (!string.IsNullOrEmpty(InstallerConfigs.ClusterHostName))
                        instance.txtLSip.Text = InstallerConfigs.ClusterHostName;
                }

                var serviceConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];

                // When true, the stored HostName and RootFolderName are shown; otherwise only an
                // upgrade pulls RootFolderName in.
                if (FsHostNamesFoundInMsDb)
                {
                    if (serviceConfig.ConfigInDbOverrides.TryGetValue("HostName", out var hostname))
                    {
                        instance.txtFSip.Text = hostname;
                    }
                    if (serviceConfig.ConfigInDbOverrides.TryGetValue("RootFolderName", out var rootFolderName))
                    {
                        instance.txtContentPath.Text = rootFolderName;
                    }
                }
                else
                {
                    // Pulling settings in for upgrade
                    if (InstallerConfigs.SetupMethod == InstallMode.UpdateVersion && serviceConfig.ConfigInDbOverrides.TryGetValue("RootFolderName", out var rootFolderName))
                    {
                        instance.txtContentPath.Text = rootFolderName;
                    }
                }

                // Runs after the stored HostName is applied, so a non-empty cluster host name
                // always wins.
                if (!string.IsNullOrEmpty(InstallerConfigs.ClusterHostName))
                    instance.txtFSip.Text = InstallerConfigs.ClusterHostName;

                instance.txtFsInstanceFqdn.Text = PrePopulateInstanceFqdn();

                // A missing key falls back to a fixed default, e.g. no "PortHttp" entry gives
                // "4650" here and no "PortHttps" gives "4646" below.
                if (!serviceConfig.ConfigInDbOverrides.TryGetValue("PortHttp", out var unsecuredPort))
                {
                    unsecuredPort = 4650.ToString();
                }
                instance.txtFSportNotSecured.Text = unsecuredPort;

                if (!serviceConfig.ConfigInDbOverrides.TryGetValue("PortHttps", out var securedPort))
                {
                    securedPort = 4646.ToString();
                }
                instance.txtFSport.Text = securedPort;


                // Host, path and browse controls are locked exactly when FsHostNamesFoundInMsDb is
                // true; the override checkbox is then the only way to unlock them, so it is
                // enabled only in that case and starts unchecked.
                instance.pHostnames.Enabled = !FsHostNamesFoundInMsDb;
                instance.txtContentPath.Enabled = !FsHostNamesFoundInMsDb;
                instance.btnBrowse.Enabled = !FsHostNamesFoundInMsDb;
                instance.cbOverrideHostAndPort.Checked = !FsHostNamesFoundInMsDb;
                instance.cbOverrideHostAndPort.Enabled = FsHostNamesFoundInMsDb;
                // The FQDN box is editable only when the SOTICONNECTMS service is not marked for
                // install, matching the condition under which ValidateAndSaveChoices stores it.
                instance.txtFsInstanceFqdn.Enabled = !IsMsInstalled();

                return instance;
            }
        }

        /// <summary>
        /// Returns false without touching any config if a field is blank or the folder cannot be
        /// created, so the screen stays open for correction.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            var serviceConfig = InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTFSS];

            if (!NotBlank(txtLSip, txtLSport, txtFSip, txtFSport, txtFSportNotSecured, txtContentPath, txtFsInstanceFqdn))
            {
                MessageBox.Show(Resources.Common_AllFieldsRequired);
                return false;
            }

            // Convert out mapped drive letters before ensure directory existence
            var check = Pathing.GetUNCPath(Dratavo.Connect.Common.LocalSettings.Paths.AddConnectRootIfMisssing(txtContentPath.Text));
            // Writes the normalized path back so the box shows the same value that is stored in
            // RootFolderName.
            txtContentPath.Text = check;
            try
            {
                if (!Directory.Exists(check))
                {
                    Directory.CreateDirectory(check);
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Incorrect file location: {PathUnc}", check);
                MessageBox.Show(Resources.Fs_IncorrectFileLocation);
                return false;
            }

            // Overrides are written only after every check has passed, so a failed attempt leaves
            // the previous values in place.
            serviceConfig.ConfigInDbOverrides["HostName"] = txtFSip.Text;
            serviceConfig.ConfigInDbOverrides["PortHttps"] = txtFSport.Text;
            serviceConfig.ConfigInDbOverrides["PortHttp"] = txtFSportNotSecured.Text;
            serviceConfig.ConfigInDbOverrides["RootFolderName"] = txtContentPath.Text;

            if (!IsMsInstalled())
                InstallerConfigs.InstanceHostName = txtFsInstanceFqdn.Text;

            serviceConfig.LogServiceIp = this.txtLSip.Text;
            serviceConfig.LogServicePort = txtLSport.Text;

            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e) => ViewLog();

        private void BtnBack_Click(object sender, EventArgs e) => Navigation.Back(this);

        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }


        /// <summary>
        /// Exits only if MaybeExit returns true.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The dialog opens at the current path with the connect root added, and the chosen path
        /// gets the same root-and-UNC normalization as on save.
        /// </summary>
        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            var folderBrowserDialog = new FolderBrowserDialog
            {
                Description = Resources.Fs_ChooseRootFolder_Title,
                ShowNewFolderButton = true,
                SelectedPath = Dratavo.Connect.Common.LocalSettings.Paths.AddConnectRootIfMisssing(txtContentPath.Text)
            };

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                var check = Pathing.GetUNCPath(Dratavo.Connect.Common.LocalSettings.Paths.AddConnectRootIfMisssing(folderBrowserDialog.SelectedPath));
                txtContentPath.Text = check;
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e) => MouseDownDrag(sender, e);
        private void OnMouseMove(object sender, MouseEventArgs e) => MouseMoveDrag(sender, e);
        private void OnMouseUp(object sender, MouseEventArgs e) => MouseUpDrag(sender, e);

        /// <summary>
        /// Wired to all three port boxes. Example: "46a46" with the caret at 3 becomes "4646", and
        /// the caret goes back to index 3.
        /// </summary>
        private void PortTextChanged(object? sender, EventArgs e)
        {
            if (sender is TextBox s)
            {
                // Rebuilding the text drops anything that char.IsDigit rejects, including signs,
                // spaces and pasted separators.
                var digitsOnly = s.Text.Where(c => char.IsDigit(c)).ToArray();
                var tmp = s.SelectionStart;
                s.Text = new string(digitsOnly);
                // Restores the caret position, because assigning Text would otherwise move it.
                s.SelectionStart = tmp;
            }
        }

        /// <summary>
        /// Fired by both txtFSip and txtLSip, but it always copies txtFSip, so the
        /// read-only-by-wiring unsecured host mirrors the secured host.
        /// </summary>
        private void NetworkAddressTextChanged(object? sender, EventArgs e)
        {
            txtFSipUnsecured.Text = txtFSip.Text;
            UpdateWarning();
        }

        /// <summary>
        /// Checks all three address fields on each call. The warning is only shown, and
        /// ValidateAndSaveChoices does not read it.
        /// </summary>
        private void UpdateWarning()
        {
            lblWarning.Text = "";

            if (
                URIHelper.IsLoopback(txtFSip.Text)
                || URIHelper.IsLoopback(txtFsInstanceFqdn.Text)
                || URIHelper.IsLoopback(txtLSip.Text)
            )
            {
                Log.Error("Loopback value for FS instance / cluster FQDN should not be used");
                lblWarning.Text = Resources.Common_NoLoopBack_Error;
            }

        }


        /// <summary>
        /// Toggles the same three controls that Instance locks, so checking the box restores
        /// editing of host, ports and path.
        /// </summary>
        private void OverrideHostAndPortCheckedChanged(object? sender, EventArgs e)
        {
            pHostnames.Enabled = cbOverrideHostAndPort.Checked;
            txtContentPath.Enabled = cbOverrideHostAndPort.Checked;
            btnBrowse.Enabled = cbOverrideHostAndPort.Checked;
        }

        /// <summary>
        /// Returns null for a blank or loopback stored host name, which leaves the FQDN box empty
        /// for the user to fill in.
        /// </summary>
        private static string? PrePopulateInstanceFqdn()
        {
            var result = InstallerConfigs.InstanceHostName;
            if (!string.IsNullOrWhiteSpace(result) && !URIHelper.IsLoopback(result))
            {
                return result;
            }

            return null;
        }
        private static bool IsMsInstalled()
            => InstallerConfigs.ServiceConfigs[ServiceNamesEnum.SOTICONNECTMS].Install;
    }
}
