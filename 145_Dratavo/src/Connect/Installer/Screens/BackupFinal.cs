/*
 * Runs the last screen of a backup: a single shared form first offers to start the backup, then
 * runs it and shows its result. Instance creates the form once and resets it to start mode on
 * every access. The Finish click checks StartOrFinishMode: in start mode it goes through
 * UpdateUiAndStart to ExecuteAsync, which runs the installer off the UI thread and feeds progress
 * back through ProgressUpdateForGui. Whatever the outcome, ExecuteAsync leaves StartOrFinishMode
 * false, so the next Finish click exits the application.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace Dratavo.Connect.Installer.Screens
{
    public partial class BackupFinal : BaseInstallForm
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(BackupFinal));

        private static BackupFinal instance;

        /// <summary>
        /// True while Finish should start the backup, false once it has been started, when Finish
        /// exits instead.
        /// </summary>
        private bool StartOrFinishMode = true;

        private string setupMethod;

        private InstallerStatus installerStatus;

        private Label lblStatus;

        private Button btnViewLog;

        private Label lblTitle;

        private Label lblSummary;

        private LinkLabel folderLink;

        private TextBox txtBackupPath;

        private TextBox txtPassword;

        private TextBox txtWarnings;

        /// <summary>
        /// Private, so the form is only reached through Instance, which keeps one shared copy.
        /// </summary>
        private BackupFinal()
        {
            this.InitializeComponent();
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnFinish, ButtonTypeEnum.NEXT);
        }

        internal static BackupFinal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BackupFinal();
                }
                // Runs on every access, not just the first, so coming back to this screen restores
                // the start text and the label state.
                instance.setupMethod = InstallerConfigs.SetupMethod.NiceName();
                instance.btnFinish.Text = Resources.Button_Start;
                instance.lblStatus.Text = string.Format(Resources.Final_InstanceStatus, Resources.Button_Start, "backup");
                ConfigureLabelsFor(true);

                return instance;
            }
        }

        /// <summary>
        /// ConfigureLabelsFor(false) disables Finish before the run begins, so a second click
        /// cannot start another backup. ExecuteAsync is not awaited, so the click handler returns
        /// while the backup continues.
        /// </summary>
        static void UpdateUiAndStart()
        {
            ConfigureLabelsFor(false);
            instance.DisplaySummary();
            instance.lblTitle.Text = Resources.BackupFinal_InProgress_Title;
            instance.ExecuteAsync();
        }

        /// <summary>
        /// Hides the result boxes in both modes. The summary label shows only in run mode, and
        /// Finish is enabled only in start mode.
        /// </summary>
        static void ConfigureLabelsFor(bool startOrFinishMode)
        {
            instance.StartOrFinishMode = startOrFinishMode;
            instance.btnFinish.Enabled = startOrFinishMode;
            instance.txtWarnings.Visible = false;
            instance.txtBackupPath.Visible = false;
            instance.txtPassword.Visible = false;
            instance.lblSummary.Visible = !startOrFinishMode;
            instance.lblStatus.Visible = true;
        }

        /// <summary>
        /// Builds the component list with "will be" before the run and "are" after it. Database
        /// Backups is listed only in CreateBackup mode.
        /// </summary>
        void DisplaySummary(bool completed = false)
        {
            var sb = new StringBuilder();
            sb.AppendLine($"The following components {(completed ? "are" : "will be")} backed up:");

            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
            {
                sb.AppendLine("      Database Backups");
            }

            var connectServiceInstaller = Services.GetRequiredService<IServiceInstaller>();
            var serviceInfo = connectServiceInstaller.GetServiceInfo("SOTICONNECT");

            // ToDictionary throws if two service entries share a ServiceName.
            var serviceDisplayLookup = serviceInfo.ToDictionary(x => x.ServiceName, x => x.DisplayName);

            // Components whose names start with the excluded prefix are skipped, and so is any
            // name with no matching service, so only components with a known display name are
            // listed.
            foreach (var s in PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM")))
            {
                if (serviceDisplayLookup.TryGetValue(s!, out var value))
                {
                    sb.AppendLine($"      {value}");
                }
            }

            lblSummary.Text = sb.ToString();
        }

        async System.Threading.Tasks.Task ExecuteAsync()
        {
            // Disabled again here because ExecuteAsync sets its own guard and does not rely on its
            // caller.
            btnFinish.Enabled = false;
            lblStatus.Text = string.Format(System.Globalization.CultureInfo.CurrentCulture, Resources.Final_FinishButton_Status, setupMethod);

            try
            {
                // Task.Run keeps the installer off the UI thread. The await resumes on the
                // WinForms context, so the control updates below run on the UI thread.
                installerStatus = await System.Threading.Tasks.Task.Run(async () =>
                {
                    var installer = CreateInstaller();
                    // Subscribed before GoAsync so the earliest progress messages reach the status
                    // label.
                    installer.OnInstallProgressUpdate += ProgressUpdateForGui;
                    return await installer.GoAsync().ConfigureAwait(false);
                });

                var successMessage = "";
                // A backup that succeeded reports CloneArchiveCreated. Any other status still shows
                // the path, password and warnings below it. Only the success text stays empty.
                if (installerStatus.EnumInstallationStatus is EnumInstallationStatus.Success or EnumInstallationStatus.CloneArchiveCreated)
                {
                    successMessage = string.Format(Resources.BackupFinal_Success);
                }

                DisplaySummary(completed: true);

                lblTitle.Text = Resources.BackupFinal_TitleComplete;
                lblStatus.Text = successMessage;

                txtBackupPath.Visible = true;
                // Shows the full archive file path, built from the configured folder and file
                // name.
                txtBackupPath.Text = string.Format(Resources.BackupFinal_Path, Path.Combine(InstallerConfigs.CloneArchivePath, InstallerConfigs.CloneArchiveName));

                txtPassword.Visible = true;
                // The archive encryption key bytes are shown as Base64 text in the password box.
                txtPassword.Text = string.Format(Resources.BackupFinal_Password, Convert.ToBase64String(InstallerConfigs.CloneArchiveEncryptionKey));

                txtWarnings.Visible = true;
                // The installer's status message is shown as warnings, whatever the status.
                txtWarnings.Text = installerStatus.Message;

                folderLink.Visible = true;
            }
            catch (Exception exception) when (exception.HResult == Common.Installer.FILEEXISTS)
            {
                lblStatus.Text = string.Format(Resources.Final_Failed_Database_FilesExist);
            }
            catch (Exception exception)
            {
                lblStatus.Text = string.Format(Resources.FInal_Failed_Status, setupMethod);
                Log.Error(exception, "{SetupMethod} Failed.", setupMethod);
                MessageBox.Show(string.Format(Resources.Final_Failed_Message, setupMethod, Environment.NewLine, exception.Message));
            }

            // Reached after success or after either catch, so Finish always becomes the exit
            // button and Cancel is hidden.
            btnFinish.Enabled = true;
            btnFinish.Text = Resources.Button_Finish;
            btnCancel.Visible = false;
        }

        private void BtnFinish_Click(object sender, EventArgs e)
        {
            if (StartOrFinishMode)
            {
                // If closing fails, the user is asked, and any answer other than Yes leaves the
                // screen in start mode.
                if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
                {
                    var msg = Resources.Warning_FailedToCloseWindowsAdminUtilities;
                    var caption = Resources.Common_ConnectWarning;

                    if (MessageBox.Show(msg, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                        return;
                }

                UpdateUiAndStart();
            }
            else
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// Opens Explorer on the archive folder. Any failure to launch is shown as a message box,
        /// not thrown.
        /// </summary>
        private void LaunchBackupDir(Object sender, EventArgs e)
        {
            try
            {
                Process.Start("C:\\Windows\\explorer.exe", InstallerConfigs.CloneArchivePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Called from the installer while it runs on the background task. Status text is
        /// marshalled to the UI thread with Invoke. The two rollback kinds show a message box with
        /// the update text instead.
        /// </summary>
        private void ProgressUpdateForGui(string update, NotificationTypeId updateType)
        {
            switch (updateType)
            {
                case NotificationTypeId.RollbackStarted:
                    MessageBox.Show(string.Format(Resources.Final_OnRollback_Message, Environment.NewLine, update));
                    break;
                case NotificationTypeId.RollbackFailed:
                    MessageBox.Show(string.Format(Resources.Final_OnRollbackFail_Message, Environment.NewLine, update));
                    break;
                default:
                    lblStatus.Invoke(() => lblStatus.Text = update);
                    break;
            }
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these mouse handlers pass to the base-class drag helpers.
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
}
