/*
 * Runs the last screen of the backup flow in a borderless WinForms installer, as one cached form
 * with two modes. In start mode the main button launches the backup. The installer then runs on a
 * worker thread and streams progress into the status label. The form then shows the archive path,
 * its base64 key and any warnings. The static Instance getter resets the form to start mode each
 * time it is read. The StartOrFinishMode flag, set by ConfigureLabelsFor, decides whether the main
 * button starts the run or exits the application.
 */
using Serilog;
using Dratavo.IoT.Common;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.UserInteraction;
using Dratavo.IoT.Installer.Properties;
using Dratavo.IoT.Installer.UserInteraction;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    public class BackupFinal : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(BackupFinal));
        /// <summary>
        /// The single shared form, created lazily by Instance; the static helpers UpdateUiAndStart
        /// and ConfigureLabelsFor dereference it, so Instance must have been read before they run.
        /// </summary>
        private static BackupFinal instance;
        /// <summary>
        /// True while the main button should start the backup; once a run begins it becomes false,
        /// and BtnFinish_Click then exits the application instead.
        /// </summary>
        private bool StartOrFinishMode = true;
        private string setupMethod;
        private InstallerStatus installerStatus;
        private IContainer components;
        private Button btnFinish;
        private Button btnCancel;
        private Label lblStatus;
        private Button btnViewLog;
        private Label lblTitle;
        private Label lblSummary;
        private LinkLabel folderLink;
        private TextBox txtBackupPath;
        private TextBox txtPassword;
        private TextBox txtWarnings;
        private BackupFinal()
        {
            InitializeComponent();

#pragma warning disable IntelliSenseEnforced
            base.StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            base.StyleButton(btnFinish, ButtonTypeEnum.NEXT);
#pragma warning restore IntelliSenseEnforced
        }

        /// <summary>
        /// Every read reapplies start mode: it refreshes setupMethod from the configs, sets the
        /// Start caption and prompt, enables the button and hides the result boxes.
        /// </summary>
        internal static BackupFinal Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new BackupFinal();
                }

                instance.setupMethod = InstallerConfigs.SetupMethod.NiceName();
                instance.btnFinish.Text = Resources.Button_Start;
                instance.lblStatus.Text = string.Format(Resources.Final_InstanceStatus, Resources.Button_Start, "backup");
                ConfigureLabelsFor(true);
                return instance;
            }
        }
        /// <summary>
        /// Switching to run mode first disables the button and shows the summary before the run
        /// begins; the returned task is discarded, so failures rely on the try/catch inside
        /// ExecuteAsync.
        /// </summary>
        private static void UpdateUiAndStart()
        {
            ConfigureLabelsFor(false);
            instance.DisplaySummary(false);
            instance.lblTitle.Text = Resources.BackupFinal_InProgress_Title;
            _ = instance.ExecuteAsync();
        }
        /// <summary>
        /// The summary label is visible only in run mode; the three result text boxes are always
        /// hidden here and only ExecuteAsync shows them again after the run.
        /// </summary>
        private static void ConfigureLabelsFor(bool startOrFinishMode)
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
        /// The completed flag only changes the verb in the heading. Services come from the WMI
        /// lookup and are listed by display name when their service name matches a previously
        /// installed component. For example, with installed components A and SOTICONNECTSIM1 and a
        /// lookup returning A with display name "Alpha", only "Alpha" is listed.
        /// </summary>
        private void DisplaySummary(bool completed = false)
        {
            var sb = new StringBuilder();

            sb.AppendLine($"The following components {(completed ? "are" : "will be")} backed up:");
            if (InstallerConfigs.SetupMethod == InstallMode.Backup) sb.AppendLine("      Database Backups");

            // ToDictionary throws if the lookup returns two services with the same service name,
            // and this call happens outside any try/catch when reached from UpdateUiAndStart.
            var componentsToDescribe = WMIServiceHelper.GetServiceInfo("SOTICONNECT").ToDictionary(x => x.ServiceName, x => x.DisplayName);
            foreach (var component in PreviouslyInstalledComponents.Where(x => !x.StartsWith("SOTICONNECTSIM")))
            {
                if (componentsToDescribe.TryGetValue(component, out var displayName))
                {
                    sb.AppendLine($"      {displayName}");
                }
            }

            lblSummary.Text = sb.ToString();
        }
        private async Task ExecuteAsync()
        {
            btnFinish.Enabled = false;
            lblStatus.Text = string.Format(CultureInfo.CurrentCulture, Resources.Final_FinishButton_Status, setupMethod);
            try
            {
                // The outer await has no ConfigureAwait(false), so after the worker finishes, the
                // control updates below resume on the UI thread; the inner ConfigureAwait(false)
                // only affects the worker lambda.
                installerStatus = await Task.Run(async () =>
                {
                    // run install on separate thread so gui can update
                    var userInteractorStrategy = UserInteractorFab.Build(GetUserInteraction);
                    var installer = new Installer.Common.Installer(
                        InstallerConfigs,
                        InstallerEncryptor,
                        userInteractorStrategy,
                        ClonePackage);
                    // The handler is attached before GoAsync so that every progress notification
                    // from the run reaches the status label.
                    installer.OnInstallProgressUpdate += ProgressUpdateForGui;
                    return await installer.GoAsync().ConfigureAwait(false);
                });
                string extraMessages = "";
                // Every status except a rolled-back clean install shows the success message; a
                // rolled-back clean install leaves the status line empty.
                if (installerStatus.EnumInstallationStatus != EnumInstallationStatus.CleanInstallationFailed_RollbackSucceeded)
                {
                    extraMessages = string.Format(CultureInfo.CurrentCulture, Resources.BackupFinal_Success);
                }
                DisplaySummary(true);
                lblTitle.Text = Resources.BackupFinal_TitleComplete;
                lblStatus.Text = extraMessages;
                txtBackupPath.Visible = true;
                // The shown path joins the archive folder and the archive name from the configs.
                txtBackupPath.Text = string.Format(Resources.BackupFinal_Path, Path.Combine(InstallerConfigs.CloneArchivePath, InstallerConfigs.CloneArchiveName));
                txtPassword.Visible = true;
                // The encryption key is shown as base64; for example, a key of bytes 01 02 03 is
                // displayed as AQID.
                txtPassword.Text = string.Format(Resources.BackupFinal_Password, Convert.ToBase64String(InstallerConfigs.CloneArchiveEncryptionKey));
                txtWarnings.Visible = true;
                txtWarnings.Text = installerStatus.Message;

                folderLink.Visible = true;
            }
            catch (Exception ex)
            {
                // A file-exists failure only sets a specific status message; any other exception
                // is logged and also shown in a message box. Both paths fall through to the button
                // reset below.
                if (ex.HResult == Installer.Common.Installer.FILEEXISTS)
                {
                    lblStatus.Text = string.Format(CultureInfo.CurrentCulture, Resources.Final_Failed_Database_FilesExist);
                }
                else
                {

                    lblStatus.Text = string.Format(CultureInfo.CurrentCulture, Resources.FInal_Failed_Status, setupMethod);
                    Log.Error(ex, "{SetupMethod} Failed.", setupMethod);
                    MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.Final_Failed_Message, setupMethod, Environment.NewLine, ex.Message)
                    );
                }
            }
            // Reached after success or failure: the button is re-enabled as Finish while
            // StartOrFinishMode stays false, so the next click exits, and Cancel is hidden.
            btnFinish.Enabled = true;
            btnFinish.Text = Resources.Button_Finish;
            btnCancel.Visible = false;

        }
        private void BtnFinish_Click(object sender, EventArgs e)
        {
            if (StartOrFinishMode)
            {
                // If the admin utilities cannot be closed, the run starts only when the user
                // answers Yes; otherwise the screen stays in start mode.
                if (!ProcessManagement.TryCloseWindowsAdminUtils(3))
                {
                    var msg = Resources.Warning_FailedToCloseWindowsAdminUtilities;
                    var title = Resources.Common_ConnectWarning;
                    if (MessageBox.Show(msg, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                    {
                        return;
                    }
                }
                UpdateUiAndStart();
            }
            else
            {
                Application.Exit();
            }
        }

        private void LaunchBackupDir(object sender, EventArgs e)
        {
            try
            {
                // Opens the archive folder in Explorer; any launch error is shown as a plain
                // message box with the exception text.
                _ = Process.Start("C:\\Windows\\explorer.exe", InstallerConfigs.CloneArchivePath);
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Rollback notices open message boxes straight from the calling thread. Other updates go
        /// through Invoke, which blocks the caller until the label is set on the UI thread; the
        /// Func&lt;string&gt; cast fits the assignment, whose value is the new text.
        /// </summary>
        private void ProgressUpdateForGui(string update, NotificationTypeId updateType)
        {
            //This method runs on the install thread to update the gui
            if (updateType == NotificationTypeId.Rollback)
            {
                _ = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.Final_OnRollback_Message, Environment.NewLine, update));
            }
            else if (updateType == NotificationTypeId.RollbackFail)
            {

                _ = MessageBox.Show(string.Format(CultureInfo.CurrentCulture, Resources.Final_OnRollbackFail_Message, Environment.NewLine, update));
            }
            else
            {
                _ = lblStatus.Invoke((Func<string>)(() => lblStatus.Text = update));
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
            { Application.Exit(); }
        }

        //Drag the window when there's no window border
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
        /// Releases the designer container when disposing, then lets the base form release the
        /// rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sizes, positions and texts come from the resource manager. The Controls.Add order sets
        /// z-order, and the form mouse handlers provide dragging because the window has no border.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(BackupFinal));
            btnCancel = new Button();
            btnFinish = new Button();
            lblStatus = new Label();
            btnViewLog = new Button();
            lblTitle = new Label();
            folderLink = new LinkLabel();
            txtBackupPath = new TextBox();
            txtPassword = new TextBox();
            txtWarnings = new TextBox();
            lblSummary = new Label();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnFinish
            // 
            btnFinish.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnFinish, "btnFinish");
            btnFinish.FlatAppearance.BorderSize = 0;
            btnFinish.ForeColor = Color.White;
            btnFinish.Name = "btnFinish";
            btnFinish.UseVisualStyleBackColor = false;
            btnFinish.Click += BtnFinish_Click;
            // 
            // lblStatus
            // 
            resources.ApplyResources(lblStatus, "lblStatus");
            lblStatus.Name = "lblStatus";
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // lblTitle
            // 
            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.Name = "lblTitle";
            // 
            // folderLink
            // 
            resources.ApplyResources(folderLink, "folderLink");
            folderLink.Name = "folderLink";
            folderLink.TabStop = true;
            folderLink.Click += LaunchBackupDir;
            // 
            // txtBackupPath
            // 
            txtBackupPath.BackColor = SystemColors.ControlLightLight;
            txtBackupPath.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtBackupPath, "txtBackupPath");
            txtBackupPath.Name = "txtBackupPath";
            txtBackupPath.ReadOnly = true;
            // 
            // txtPassword
            // 
            txtPassword.BackColor = SystemColors.ControlLightLight;
            txtPassword.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            txtPassword.ReadOnly = true;
            // 
            // txtWarnings
            // 
            txtWarnings.BackColor = SystemColors.ControlLightLight;
            txtWarnings.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtWarnings, "txtWarnings");
            txtWarnings.ForeColor = Color.DarkOrange;
            txtWarnings.Name = "txtWarnings";
            txtWarnings.ReadOnly = true;
            // 
            // lblSummary
            // 
            resources.ApplyResources(lblSummary, "lblSummary");
            lblSummary.Name = "lblSummary";
            // 
            // BackupFinal
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(lblSummary);
            Controls.Add(txtWarnings);
            Controls.Add(txtPassword);
            Controls.Add(txtBackupPath);
            Controls.Add(lblTitle);
            Controls.Add(btnViewLog);
            Controls.Add(lblStatus);
            Controls.Add(btnCancel);
            Controls.Add(btnFinish);
            Controls.Add(folderLink);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "BackupFinal";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
