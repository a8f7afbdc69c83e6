/*
 * Provides the installer screen that collects cloning options: a target folder when creating a
 * backup, or an existing backup file and its password when restoring or updating. Instance reuses
 * one form and rearranges its labels and panels for the current InstallerConfigs.SetupMethod each
 * time it is fetched. When Next is clicked, ValidateAndSaveChoicesAsync checks the inputs and
 * writes them to InstallerConfigs, and the screen moves forward only when that returns true. In
 * restore and update modes a backup package is loaded and checked against the installed .NET
 * version before anything is saved.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using Dratavo.Connect.Common;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Properties;

using System.IO;
namespace Dratavo.Connect.Installer.Screens
{
    public class ConfigureCloningOptions : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigureCloningOptions));

        /// <summary>
        /// Single shared form, created on first access to Instance and kept for later visits to
        /// this screen.
        /// </summary>
        private static ConfigureCloningOptions instance;

        /// <summary>
        /// Folder created under the process's current directory when no archive path is saved yet.
        /// </summary>
        private const string DefaultSaveFolderName = "backups";

        private IContainer components;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private TextBox txtSavePath;
        private Label lblTitle;
        private Label label2;
        private Label lblPath;
        private Button btnChangeSavePath;
        private Label label1;
        private TextBox txtArchiveDescription;
        private Label lblPassword;
        private TextBox txtPassword;
        private FlowLayoutPanel flowLayoutPanel1;
        private Panel panel1;
        private Panel panelDescription;
        private Panel panelPassword;
        private Label lblInProgress;
        private CheckBox cbSkipLogs;

        /// <summary>
        /// With a current directory of C:\Setup this returns C:\Setup\backups.
        /// </summary>
        private static string GetDefaultSavePath()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), DefaultSaveFolderName);
        }

        private ConfigureCloningOptions()
        {
            InitializeComponent();

            StyleButton(btnBack,ButtonTypeEnum.BACK);
            StyleButton(btnCancel,ButtonTypeEnum.CANCEL);
            StyleButton(btnNext,ButtonTypeEnum.NEXT);
        }

        internal static ConfigureCloningOptions Instance
        {
            get
            {
                if (instance is null)
                {
                    // The skip-logs checkbox is seeded from InstallerConfigs only here, so on
                    // later visits it keeps whatever the user last chose.
                    instance = new ConfigureCloningOptions
                    {
                        cbSkipLogs = { Checked = InstallerConfigs.CloneSkipLogs }
                    };
                }

                if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
                {
                    instance.lblTitle.Text = "Configure backup option";
                    instance.lblPath.Text = "Save the backup to";
                    instance.lblInProgress.Visible = false;
                    instance.panelPassword.Visible = false;
                    instance.panelDescription.Visible = true;
                    // A path saved on an earlier pass is shown again; otherwise the default
                    // backups folder is offered.
                    instance.txtSavePath.Text = string.IsNullOrEmpty(InstallerConfigs.CloneArchivePath) ? GetDefaultSavePath() : InstallerConfigs.CloneArchivePath;
                }
                else
                {
                    instance.lblTitle.Text = InstallerConfigs.SetupMethod == InstallMode.UpdateBackup
                        ? "Configure backup option"
                        : "Configure restore option";
                    instance.lblPath.Text = "Path to existing backup";
                    instance.lblInProgress.Visible = false;
                    instance.panelPassword.Visible = true;
                    instance.panelDescription.Visible = false;
                    // The path is cleared on every access in these modes, so the user must pick
                    // the backup file again each time.
                    instance.txtSavePath.Text = string.Empty;
                }
                return instance;
            }
        }

        /// <summary>
        /// Runs on the UI thread from BtnNext_Click. Each rejection shows its message and returns
        /// false; InstallerConfigs is written only after the checks for the current mode pass.
        /// </summary>
        private async Task<bool> ValidateAndSaveChoicesAsync()
        {
            if (string.IsNullOrWhiteSpace(txtSavePath.Text))
            {
                MessageBox.Show(Resources.InstallPath_InvalidDirectory_Error);
                return false;
            }

            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
            {
                //https://learn.microsoft.com/en-us/dotnet/api/system.io.path.getinvalidpathchars?redirectedfrom=MSDN&view=net-6.0
                var invalidPathChars = Path.GetInvalidPathChars();
                // Path.GetInvalidPathChars is checked before Directory.CreateDirectory so an
                // illegal name gets the invalid-directory message instead of the generic creation
                // error.
                if (txtSavePath.Text.Any(x => invalidPathChars.Contains(x)))
                {
                    MessageBox.Show(Resources.InstallPath_InvalidDirectory_Error);
                    return false;
                }
                try
                {
                    // This also succeeds when the folder already exists, so only creation failures
                    // such as missing rights are rejected here.
                    Directory.CreateDirectory(txtSavePath.Text);
                } 
                catch(Exception ex)
                {
                    Log.Error(ex, "Failed to create directory at {S}", txtSavePath.Text);
                    MessageBox.Show(Resources.ConfigureCloningOptions_DirectoryNotFound);
                    return false;
                }
               
                InstallerConfigs.CloneArchiveDescription = txtArchiveDescription.Text;
                InstallerConfigs.CloneArchivePath = txtSavePath.Text;
                Log.Debug("Set clone archive path to {InstallerConfigsCloneArchivePath}", InstallerConfigs.CloneArchivePath);
            }
            else
            {
                if (string.IsNullOrWhiteSpace(txtPassword.Text))
                {
                    MessageBox.Show(Resources.ConfigureCloningOptions_PasswordEmpty);
                    return false;
                }

                // The password is checked before the file, so an empty password is reported even
                // when the path is also wrong.
                if (!File.Exists(txtSavePath.Text))
                {
                    MessageBox.Show(Resources.ConfigureCloningOptions_FileNotFound);
                    return false;
                }

                // Any package loaded on an earlier attempt is disposed before a new one is read.
                ClonePackage?.Dispose();
                try
                {
                    var cloneValidation = Services.GetRequiredService<CloneConfigurationValidation>();
                    ClonePackage = await cloneValidation.ValidateExistingBackupReadableAsync(txtSavePath.Text, txtPassword.Text);
                    Log.Information("Loaded backup version {ContextCommonProductVersion}", ClonePackage.Context.CommonProductVersion);

                    // The .NET version the backup needs is derived from its product version; a
                    // missing runtime is thrown so it reaches the same catch and message as an
                    // unreadable archive, with ex.Message included.
                    if (!DotNetHelper.IsDotNetInstalled(InstallerHelper.GetRequiredDotNetVersion(ClonePackage.Context.CommonProductVersion),
                            out int installedDotNetVersion))
                    {
                        throw new Exception(string.Format(Resources.LatestDotnet_NotInstalled, installedDotNetVersion));
                    }
                }
                catch (Exception ex)
                {
                    ClonePackage?.Dispose();
                    Log.Error(ex, "Failed to validate clone package form");
                    MessageBox.Show(string.Format(Resources.ConfigureCloningOptions_InvalidArchive, ex.Message));
                    return false;
                }

                // The full file path is split for storage: D:\bk\site.zip gives CloneArchivePath
                // D:\bk and CloneArchiveName site.zip.
                InstallerConfigs.CloneArchivePath = Path.GetDirectoryName(txtSavePath.Text);
                InstallerConfigs.CloneArchiveName = Path.GetFileName(txtSavePath.Text);
                // The password text is read as Base64 and the decoded bytes are stored as the
                // encryption key.
                InstallerConfigs.CloneArchiveEncryptionKey = Convert.FromBase64String(txtPassword.Text);
            }

            // Reached only after the checks for the current mode have passed, and saved in both
            // modes.
            InstallerConfigs.CloneSkipLogs = cbSkipLogs.Checked;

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

        private async void BtnNext_Click(object sender, EventArgs e)
        {
            // The in-progress label is only used in restore and update modes, where the backup is
            // read during validation.
            if (InstallerConfigs.SetupMethod != InstallMode.CreateBackup)
            {
                lblInProgress.Visible = true;
            }
            // Back and Next stay disabled until validation finishes, so a second click cannot
            // start another validation or leave the screen while a backup is being read.
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            UseWaitCursor = true;
            // Awaiting the backup load keeps the window responsive while it is read.
            var success = await ValidateAndSaveChoicesAsync();
            btnBack.Enabled = true;
            btnNext.Enabled = true;
            UseWaitCursor = false;
            if (InstallerConfigs.SetupMethod != InstallMode.CreateBackup)
            {
                lblInProgress.Visible = false;
            }
            // On failure the user stays on this screen with the buttons re-enabled, after the
            // message shown by validation.
            if (success)
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Application.Exit runs only when MaybeExit returns true.
            if (MaybeExit(this))
                Application.Exit();
        }

        /// <summary>
        /// These three handlers pass mouse events to the base form's drag helpers; the form has no
        /// border or title bar (set in InitializeComponent).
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

        private void btnChangeSavePath_Click(object sender, EventArgs e)
        {
            if (InstallerConfigs.SetupMethod == InstallMode.CreateBackup)
            {
                // Backup creation needs a folder, so a folder browser is shown, starting at the
                // current text and allowing new folders.
                var fdb = new FolderBrowserDialog();
                {
                    fdb.ShowNewFolderButton = true;
                    fdb.Description = Resources.ConfigureCloningOptions_FileBrowserInfo;
                    fdb.SelectedPath = txtSavePath.Text;
                    if (fdb.ShowDialog() == DialogResult.OK)
                    {
                        txtSavePath.Text = fdb.SelectedPath;
                    }
                }
            }
            else
            {
                // Restore and update need an existing backup file, so a single-file picker is
                // shown that only accepts files that exist.
                using (var ofd = new OpenFileDialog())
                {
                    ofd.CheckFileExists = true;
                    ofd.Multiselect = false;
                    ofd.Title = Resources.ConfigureCloningOptions_FileBrowserInfo;
                    ofd.FileName = txtSavePath.Text;
                    if (ofd.ShowDialog() == DialogResult.OK)
                    {
                        txtSavePath.Text = ofd.FileName;
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components is only disposed when it was created, and only on an explicit dispose,
            // not from the finalizer.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, applies text and layout from the form's resources, and wires the
        /// click and mouse handlers. The flow panel stacks the path panel, description panel,
        /// password panel, skip-logs checkbox and in-progress label. Hidden controls take no space
        /// in a FlowLayoutPanel, so the per-mode Visible changes in Instance close up the gaps.
        /// Layout is suspended while controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureCloningOptions));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            txtSavePath = new TextBox();
            lblTitle = new Label();
            label2 = new Label();
            lblPath = new Label();
            btnChangeSavePath = new Button();
            label1 = new Label();
            txtArchiveDescription = new TextBox();
            lblPassword = new Label();
            txtPassword = new TextBox();
            flowLayoutPanel1 = new FlowLayoutPanel();
            panel1 = new Panel();
            panelDescription = new Panel();
            panelPassword = new Panel();
            cbSkipLogs = new CheckBox();
            lblInProgress = new Label();
            flowLayoutPanel1.SuspendLayout();
            panel1.SuspendLayout();
            panelDescription.SuspendLayout();
            panelPassword.SuspendLayout();
            SuspendLayout();

            btnViewLog.BackColor = Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;

            btnCancel.BackColor = Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;

            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;

            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += BtnNext_Click;

            resources.ApplyResources(txtSavePath, "txtSavePath");
            txtSavePath.Name = "txtSavePath";

            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.BackColor = SystemColors.ButtonHighlight;
            lblTitle.Name = "lblTitle";

            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";

            resources.ApplyResources(lblPath, "lblPath");
            lblPath.Name = "lblPath";

            btnChangeSavePath.BackColor = Color.LightSeaGreen;
            btnChangeSavePath.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnChangeSavePath, "btnChangeSavePath");
            btnChangeSavePath.ForeColor = Color.White;
            btnChangeSavePath.Name = "btnChangeSavePath";
            btnChangeSavePath.UseVisualStyleBackColor = true;
            btnChangeSavePath.Click += btnChangeSavePath_Click;

            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";

            resources.ApplyResources(txtArchiveDescription, "txtArchiveDescription");
            txtArchiveDescription.Name = "txtArchiveDescription";

            resources.ApplyResources(lblPassword, "lblPassword");
            lblPassword.Name = "lblPassword";

            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            txtPassword.UseSystemPasswordChar = true;

            flowLayoutPanel1.Controls.Add(panel1);
            flowLayoutPanel1.Controls.Add(panelDescription);
            flowLayoutPanel1.Controls.Add(panelPassword);
            flowLayoutPanel1.Controls.Add(cbSkipLogs);
            flowLayoutPanel1.Controls.Add(lblInProgress);
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            flowLayoutPanel1.Name = "flowLayoutPanel1";

            panel1.Controls.Add(lblPath);
            panel1.Controls.Add(txtSavePath);
            panel1.Controls.Add(btnChangeSavePath);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";

            panelDescription.Controls.Add(label1);
            panelDescription.Controls.Add(txtArchiveDescription);
            resources.ApplyResources(panelDescription, "panelDescription");
            panelDescription.Name = "panelDescription";

            panelPassword.Controls.Add(lblPassword);
            panelPassword.Controls.Add(txtPassword);
            resources.ApplyResources(panelPassword, "panelPassword");
            panelPassword.Name = "panelPassword";

            resources.ApplyResources(cbSkipLogs, "cbSkipLogs");
            cbSkipLogs.Name = "cbSkipLogs";
            cbSkipLogs.UseVisualStyleBackColor = true;

            resources.ApplyResources(lblInProgress, "lblInProgress");
            lblInProgress.ForeColor = Color.DarkOrange;
            lblInProgress.Name = "lblInProgress";

            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            Controls.Add(label2);
            Controls.Add(lblTitle);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(flowLayoutPanel1);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureCloningOptions";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;

            flowLayoutPanel1.ResumeLayout(false);
            flowLayoutPanel1.PerformLayout();
            panel1.ResumeLayout(false);
            panel1.PerformLayout();
            panelDescription.ResumeLayout(false);
            panelDescription.PerformLayout();
            panelPassword.ResumeLayout(false);
            panelPassword.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
