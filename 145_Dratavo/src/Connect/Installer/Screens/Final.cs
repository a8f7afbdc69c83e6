using System;
using System.Windows.Forms;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Last screen of install, update, uninstall, failover, connection-string change and restore:
    /// Start runs the installer for the chosen mode, Finish then exits. RepairDtd derives from it.
    /// </summary>
    public class Final : BaseInstallForm
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(Final));

        private static Final instance;

        /// <summary>True: Start runs the installer. False: Finish exits the application.</summary>
        private bool startMode = true;

        protected Label lblStatus;
        private Button btnFinish;
        private Button btnBack;
        private Button btnCancel;

        protected Final()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnFinish, ButtonTypeEnum.NEXT);
        }

        /// <summary>
        /// One screen is reused. Every access resets it to start mode, so returning after a run
        /// shows Start again.
        /// </summary>
        internal static Final Instance => Reset(instance ??= new Final());

        /// <summary>Every access resets the screen to start mode.</summary>
        protected static T Reset<T>(T screen) where T : Final
        {
            screen.startMode = true;
            screen.btnFinish.Text = Resources.Button_Start;
            screen.btnBack.Visible = screen.btnCancel.Visible = true;
            screen.lblStatus.Text = string.Format(Resources.Final_InstanceStatus, Resources.Button_Start, InstallerConfigs.SetupMethod.NiceName());
            return screen;
        }

        protected async System.Threading.Tasks.Task ExecuteAsync()
        {
            var setupMethod = InstallerConfigs.SetupMethod.NiceName();
            // Finish stays disabled during the run so a second click cannot start another install.
            btnFinish.Enabled = btnBack.Visible = false;
            lblStatus.Text = string.Format(Resources.Final_FinishButton_Status, setupMethod);
            try
            {
                // The installer runs on a pool thread so the window stays responsive. The await
                // resumes on the UI thread, so the label can be set directly afterwards.
                var status = await System.Threading.Tasks.Task.Run(async () =>
                {
                    var installer = CreateInstaller();
                    installer.OnInstallProgressUpdate += ProgressUpdateForGui;
                    return await installer.GoAsync().ConfigureAwait(false);
                });
                lblStatus.Text = status.EnumInstallationStatus switch
                {
                    EnumInstallationStatus.Success => string.Format(Resources.Final_Compled_Status, setupMethod),
                    EnumInstallationStatus.PartialSuccess => string.Format(Resources.Installer_Partial_Failure_Status, setupMethod, status.Message),
                    _ => FailedStatusText(status, setupMethod)
                };
            }
            catch (Exception exception) when (exception.HResult == Common.Installer.FILEEXISTS)
            {
                // This is matched by HResult before the general handler, so existing database
                // files get their own text with no log entry or message box.
                lblStatus.Text = Resources.Final_Failed_Database_FilesExist;
            }
            catch (Exception exception)
            {
                lblStatus.Text = string.Format(Resources.FInal_Failed_Status, setupMethod);
                Log.Error(exception, "{SetupMethod} Failed.", setupMethod);
                MessageBox.Show(string.Format(Resources.Final_Failed_Message, setupMethod, Environment.NewLine, exception.Message));
            }
            // Whatever the outcome, the next click exits.
            startMode = false;
            btnFinish.Enabled = true;
            btnFinish.Text = Resources.Button_Finish;
            btnCancel.Visible = false;
        }

        /// <summary>
        /// It is virtual so a derived screen can word the failure differently.
        /// </summary>
        protected virtual string FailedStatusText(InstallerStatus status, string setupMethod) =>
            string.Format(Resources.FInal_Failed_Status, setupMethod) + Environment.NewLine + status.Message;

        private void ProgressUpdateForGui(string update, NotificationTypeId updateType)
        {
            // These updates arrive on the installer's worker thread, which is why the label is set
            // through Invoke.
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

        private void BtnFinish_Click(object sender, EventArgs e)
        {
            if (!startMode)
            {
                // After a run, Finish exits without the confirmation that Cancel asks for.
                Application.Exit();
                return;
            }
            // If the admin utilities cannot be closed, only a Yes answer continues. Any other
            // answer leaves the screen in start mode.
            if (!ProcessManagement.TryCloseWindowsAdminUtils(3) &&
                MessageBox.Show(Resources.Warning_FailedToCloseWindowsAdminUtilities, Resources.Common_ConnectWarning, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
            {
                return;
            }
            // Not awaited: ExecuteAsync catches its own exceptions and re-enables the button.
            _ = ExecuteAsync();
        }

        private void BtnBack_Click(object sender, EventArgs e) => Navigation.Back(this);

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        private void InitializeComponent()
        {
            lblStatus = new Label { Location = new System.Drawing.Point(40, 80), Size = new System.Drawing.Size(560, 280) };
            btnBack = new Button { Text = "Back", Location = new System.Drawing.Point(320, 400) };
            btnFinish = new Button { Location = new System.Drawing.Point(415, 400) };
            btnCancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(510, 400) };
            btnBack.Click += BtnBack_Click;
            btnFinish.Click += BtnFinish_Click;
            btnCancel.Click += BtnCancel_Click;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(640, 460);
            BackgroundImage = Resources.installer_background;
            FormBorderStyle = FormBorderStyle.None;
            Name = GetType().Name;
            Controls.AddRange(new Control[] { lblStatus, btnBack, btnFinish, btnCancel });
            ResumeLayout(false);
        }
    }
}
