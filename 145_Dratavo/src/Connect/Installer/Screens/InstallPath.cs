using System;
using System.IO;
using System.Windows.Forms;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Asks for the folder the components are installed to, kept in InstallerConfigs.InstallDir.
    /// </summary>
    public class InstallPath : BaseInstallForm
    {
        private static InstallPath instance;

        private Label lblDescription;
        private TextBox txtInstallDir;
        private Button btnBrowse;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;

        private InstallPath()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnBrowse, ButtonTypeEnum.OTHER);
        }

        internal static InstallPath Instance
        {
            get
            {
                instance ??= new InstallPath();
                // Shows the folder from the configuration (or an earlier visit) on every access.
                instance.txtInstallDir.Text = InstallerConfigs.InstallDir;
                return instance;
            }
        }

        /// <summary>
        /// The folder must be an absolute path; it is created by the install if it does not exist.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            var dir = txtInstallDir.Text.Trim();
            // This rejects blank paths, relative ones such as "Program Files\X", drive-relative
            // "C:foo" and rooted-only "\foo". "C:\Dratavo" passes.
            if (!NotBlank(dir) || !Path.IsPathFullyQualified(dir) || dir.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
            {
                MessageBox.Show(this, Resources.InstallPath_InvalidDirectory_Error, Resources.DRATAVOConnect_Title);
                return false;
            }
            // The trimmed value is saved, and the box shows it on the next access.
            InstallerConfigs.InstallDir = dir;
            return true;
        }

        private void BtnBrowse_Click(object sender, EventArgs e)
        {
            // The dialog opens at the current text. Cancel leaves the box unchanged.
            using var dialog = new FolderBrowserDialog { SelectedPath = txtInstallDir.Text };
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                txtInstallDir.Text = dialog.SelectedPath;
            }
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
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
            lblDescription = new Label { Text = Resources.InstallPath_Description, Location = new System.Drawing.Point(40, 80), Size = new System.Drawing.Size(560, 40) };
            txtInstallDir = new TextBox { Location = new System.Drawing.Point(40, 130), Size = new System.Drawing.Size(460, 23) };
            btnBrowse = new Button { Text = "Browse...", Location = new System.Drawing.Point(510, 126), Size = new System.Drawing.Size(90, 34) };
            btnBack = new Button { Text = "Back", Location = new System.Drawing.Point(320, 400) };
            btnNext = new Button { Text = "Next", Location = new System.Drawing.Point(415, 400) };
            btnCancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(510, 400) };
            btnBrowse.Click += BtnBrowse_Click;
            btnBack.Click += BtnBack_Click;
            btnNext.Click += BtnNext_Click;
            btnCancel.Click += BtnCancel_Click;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(640, 460);
            BackgroundImage = Resources.installer_background;
            FormBorderStyle = FormBorderStyle.None;
            Name = "InstallPath";
            Controls.AddRange(new Control[] { lblDescription, txtInstallDir, btnBrowse, btnBack, btnNext, btnCancel });
            ResumeLayout(false);
        }
    }
}
