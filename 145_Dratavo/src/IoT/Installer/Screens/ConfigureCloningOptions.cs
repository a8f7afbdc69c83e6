/*
 * A wizard screen that collects cloning settings before the installer moves on. In backup mode it
 * asks for a folder and a description for the archive to be written; in the other modes it asks
 * for an existing archive file and its password. One shared instance is reused, and each read of
 * Instance reapplies the layout for the current InstallerConfigs.SetupMethod, so the mode must be
 * set before the screen is fetched. Next runs the validation, which writes accepted values into
 * InstallerConfigs and, outside backup mode, loads the archive into ClonePackage. Only when
 * validation succeeds does it ask Navigation for the following screen.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services.Cloning;
using Dratavo.IoT.Installer.Properties;

namespace Dratavo.IoT.Installer.Screens
{
    public class ConfigureCloningOptions : BaseInstallForm
    {
        /// <summary>
        /// Cached screen created on the first read of Instance and never replaced, so control
        /// values such as the skip-logs checkbox and the password text persist between visits.
        /// </summary>
        private static ConfigureCloningOptions instance;
        /// <summary>
        /// Appended to the current directory when no archive path is stored yet; a working
        /// directory of C:\Setup gives C:\Setup\backups.
        /// </summary>
        private const string DefaultSaveFolderName = "backups";
        private static readonly Serilog.ILogger Log = Serilog.Log.ForContext(typeof(ConfigureCloningOptions));

        private System.ComponentModel.IContainer components;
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
        /// Private so that only Instance constructs the form; the buttons are styled after
        /// InitializeComponent because they do not exist before it runs.
        /// </summary>
        private ConfigureCloningOptions()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        /// <summary>
        /// Uses the process working directory at the time of the call, not the location of the
        /// executable.
        /// </summary>
        private static string GetDefaultSavePath()
        {
            return Path.Combine(Directory.GetCurrentDirectory(), DefaultSaveFolderName);
        }

        /// <summary>
        /// The checkbox is seeded from CloneSkipLogs only when the form is first created, but
        /// titles, panel visibility and the path are reset on every read. In backup mode the stored
        /// path or the default is shown. In the other modes the path box is emptied, so a file path
        /// from an earlier visit is not kept.
        /// </summary>
        internal static ConfigureCloningOptions Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigureCloningOptions();
                    instance.cbSkipLogs.Checked = InstallerConfigs.CloneSkipLogs;
                }

                if (InstallerConfigs.SetupMethod == InstallMode.BACKUP)
                {
                    instance.lblTitle.Text = "Configure backup option";
                    instance.lblPath.Text = "Save the backup to";
                    instance.lblInProgress.Visible = false;
                    instance.panelPassword.Visible = false;
                    instance.panelDescription.Visible = true;
                    instance.txtSavePath.Text = string.IsNullOrEmpty(InstallerConfigs.CloneArchivePath)
                        ? GetDefaultSavePath()
                        : InstallerConfigs.CloneArchivePath;
                }
                else
                {
                    // PREVALIDATE shares the file-and-password layout of a restore but keeps the
                    // backup title.
                    instance.lblTitle.Text = InstallerConfigs.SetupMethod == InstallMode.PREVALIDATE
                        ? "Configure backup option"
                        : "Configure restore option";
                    instance.lblPath.Text = "Path to existing backup";
                    instance.lblInProgress.Visible = false;
                    instance.panelPassword.Visible = true;
                    instance.panelDescription.Visible = false;
                    instance.txtSavePath.Text = string.Empty;
                }

                return instance;
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, which shows a message, returns false
        /// and leaves InstallerConfigs unchanged. Backup mode needs a path with no invalid
        /// characters whose directory can be created; an existing directory also passes. The other
        /// modes need a password, an existing file and an archive that opens.
        /// </summary>
        private async Task<bool> ValidateAndSaveChoicesAsync()
        {
            if (string.IsNullOrWhiteSpace(txtSavePath.Text))
            {
                MessageBox.Show(Resources.InstallPath_InvalidDirectory_Error);
                return false;
            }

            if (InstallerConfigs.SetupMethod == InstallMode.BACKUP)
            {
                // Invalid characters are rejected before CreateDirectory is called, so malformed
                // text gets the invalid-directory message rather than the directory-creation one.
                var invalidPathChars = Path.GetInvalidPathChars();
                if (txtSavePath.Text.Any(x => invalidPathChars.Contains(x)))
                {
                    MessageBox.Show(Resources.InstallPath_InvalidDirectory_Error);
                    return false;
                }
                try
                {
                    Directory.CreateDirectory(txtSavePath.Text);
                }
                catch (Exception ex)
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

                if (!File.Exists(txtSavePath.Text))
                {
                    MessageBox.Show(Resources.ConfigureCloningOptions_FileNotFound);
                    return false;
                }

                // Any package from an earlier Next press is disposed before a new archive is
                // opened.
                ClonePackage?.Dispose();
                try
                {
                    //We load the configuration now to have more input on the error handling
                    ClonePackage = await CloneConfigurationValidation.ValidateExistingBackupReadableAsync(txtSavePath.Text, txtPassword.Text);

                    Log.Information("Loaded backup version {ContextCommonProductVersion}", ClonePackage.Context.CommonProductVersion);

                    // The required .NET version comes from the product version recorded in the
                    // archive. Throwing here routes a missing runtime through the catch below, so
                    // the user sees it inside the invalid-archive message.
                    if (!InstallerHelper.IsDotNetInstalled(InstallerHelper.GetRequiredDotNetVersion(ClonePackage.Context.CommonProductVersion), out int dotnetVersion))
                    {
                        throw new Exception(string.Format(Resources.LatestDotnet_NotInstalled, dotnetVersion));
                    }
                }
                catch (Exception ex)
                {
                    // This also covers a package that loaded but then failed the .NET check.
                    ClonePackage?.Dispose();
                    Log.Error(ex, "Failed to validate clone package form");
                    MessageBox.Show(string.Format(Resources.ConfigureCloningOptions_InvalidArchive, ex.Message));
                    return false;
                }

                // The chosen file is split in two: D:\b\site.zip stores CloneArchivePath D:\b and
                // CloneArchiveName site.zip. In backup mode the same CloneArchivePath holds a
                // folder instead.
                InstallerConfigs.CloneArchivePath = Path.GetDirectoryName(txtSavePath.Text);
                InstallerConfigs.CloneArchiveName = Path.GetFileName(txtSavePath.Text);
                // The key bytes are decoded from the password text as Base64.
                InstallerConfigs.CloneArchiveEncryptionKey = Convert.FromBase64String(txtPassword.Text);
            }

            // Reached in both modes, and only after every check has passed.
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
            if (InstallerConfigs.SetupMethod != InstallMode.BACKUP)
            {
                // Only the modes that load an archive during validation show the in-progress
                // label.
                lblInProgress.Visible = true;
            }
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            UseWaitCursor = true;

            // The checks run on the UI thread and await the archive load, so the form stays responsive
            // while a restore archive is opened and read; Back and Next are disabled first so the user
            // cannot navigate or start a second run meanwhile.
            var isValid = await ValidateAndSaveChoicesAsync();

            // Controls are restored whether validation passed or failed, so a failed attempt
            // leaves the screen usable for correction.
            btnBack.Enabled = true;
            btnNext.Enabled = true;
            UseWaitCursor = false;
            if (InstallerConfigs.SetupMethod != InstallMode.BACKUP)
            {
                lblInProgress.Visible = false;
            }

            if (isValid)
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so these three handlers pass the mouse events to the base drag
        /// helpers to let the user move the window.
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
            // Backup mode picks a folder, and the other modes pick one existing file. Both dialogs
            // start from the current text.
            if (InstallerConfigs.SetupMethod == InstallMode.BACKUP)
            {
                var folderBrowser = new FolderBrowserDialog();
                folderBrowser.ShowNewFolderButton = true;
                folderBrowser.Description = Resources.ConfigureCloningOptions_FileBrowserInfo;
                folderBrowser.SelectedPath = txtSavePath.Text;
                if (folderBrowser.ShowDialog() == DialogResult.OK)
                {
                    txtSavePath.Text = folderBrowser.SelectedPath;
                }

                return;
            }

            using (var fileBrowser = new OpenFileDialog())
            {
                fileBrowser.CheckFileExists = true;
                fileBrowser.Multiselect = false;
                fileBrowser.Title = Resources.ConfigureCloningOptions_FileBrowserInfo;
                fileBrowser.FileName = txtSavePath.Text;
                if (fileBrowser.ShowDialog() == DialogResult.OK)
                {
                    txtSavePath.Text = fileBrowser.FileName;
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        /// <summary>
        /// The panels sit in flowLayoutPanel1, so hiding panelPassword or panelDescription moves
        /// the later controls up. Text, sizes and positions come from the form's resource file
        /// through ApplyResources.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureCloningOptions));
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
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = System.Drawing.Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // btnCancel
            // 
            btnCancel.BackColor = System.Drawing.Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnBack
            // 
            btnBack.BackColor = System.Drawing.Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = System.Drawing.Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += BtnNext_Click;
            // 
            // txtSavePath
            // 
            resources.ApplyResources(txtSavePath, "txtSavePath");
            txtSavePath.Name = "txtSavePath";
            // 
            // lblTitle
            // 
            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            lblTitle.Name = "lblTitle";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // lblPath
            // 
            resources.ApplyResources(lblPath, "lblPath");
            lblPath.Name = "lblPath";
            // 
            // btnChangeSavePath
            // 
            btnChangeSavePath.BackColor = System.Drawing.Color.LightSeaGreen;
            btnChangeSavePath.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnChangeSavePath, "btnChangeSavePath");
            btnChangeSavePath.ForeColor = System.Drawing.Color.White;
            btnChangeSavePath.Name = "btnChangeSavePath";
            btnChangeSavePath.UseVisualStyleBackColor = true;
            btnChangeSavePath.Click += btnChangeSavePath_Click;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // txtArchiveDescription
            // 
            resources.ApplyResources(txtArchiveDescription, "txtArchiveDescription");
            txtArchiveDescription.Name = "txtArchiveDescription";
            // 
            // lblPassword
            // 
            resources.ApplyResources(lblPassword, "lblPassword");
            lblPassword.Name = "lblPassword";
            // 
            // txtPassword
            // 
            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            txtPassword.UseSystemPasswordChar = true;
            // 
            // flowLayoutPanel1
            // 
            flowLayoutPanel1.Controls.Add(panel1);
            flowLayoutPanel1.Controls.Add(panelDescription);
            flowLayoutPanel1.Controls.Add(panelPassword);
            flowLayoutPanel1.Controls.Add(cbSkipLogs);
            flowLayoutPanel1.Controls.Add(lblInProgress);
            resources.ApplyResources(flowLayoutPanel1, "flowLayoutPanel1");
            flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // panel1
            // 
            panel1.Controls.Add(lblPath);
            panel1.Controls.Add(txtSavePath);
            panel1.Controls.Add(btnChangeSavePath);
            resources.ApplyResources(panel1, "panel1");
            panel1.Name = "panel1";
            // 
            // panelDescription
            // 
            panelDescription.Controls.Add(label1);
            panelDescription.Controls.Add(txtArchiveDescription);
            resources.ApplyResources(panelDescription, "panelDescription");
            panelDescription.Name = "panelDescription";
            // 
            // panelPassword
            // 
            panelPassword.Controls.Add(lblPassword);
            panelPassword.Controls.Add(txtPassword);
            resources.ApplyResources(panelPassword, "panelPassword");
            panelPassword.Name = "panelPassword";
            // 
            // cbSkipLogs
            // 
            resources.ApplyResources(cbSkipLogs, "cbSkipLogs");
            cbSkipLogs.Name = "cbSkipLogs";
            cbSkipLogs.UseVisualStyleBackColor = true;
            // 
            // lblInProgress
            // 
            resources.ApplyResources(lblInProgress, "lblInProgress");
            lblInProgress.ForeColor = System.Drawing.Color.DarkOrange;
            lblInProgress.Name = "lblInProgress";
            // 
            // ConfigureCloningOptions
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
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
