using System;
using System.Windows.Forms;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Asks for the first administrator of the Management Service (on restore: the admin user to
    /// reset), kept in InstallerConfigs.InitialUserUsername / InitialUserPassword.
    /// </summary>
    public class InitialUser : BaseInstallForm
    {
        private static InitialUser instance;

        private Label lblTitle;
        private Label lblPasswordTemp;
        private TextBox txtUsername;
        private TextBox txtPassword;
        private TextBox txtPasswordConfirm;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;

        private InitialUser()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        internal static InitialUser Instance
        {
            get
            {
                // The screen is built once. The title is refreshed on every access because the
                // setup method can change between visits.
                instance ??= new InitialUser();
                instance.lblTitle.Text = InstallerConfigs.SetupMethod == InstallMode.RestoreBackup ? Resources.InitialUser_TitleRestore : Resources.InitialUser_Title;
                // The name is prefilled from configuration only while the box is empty, so a name
                // typed earlier survives leaving and returning. The password boxes are never
                // prefilled.
                if (string.IsNullOrEmpty(instance.txtUsername.Text))
                {
                    instance.txtUsername.Text = InstallerConfigs.InitialUserUsername;
                }
                return instance;
            }
        }

        /// <summary>
        /// User name and password must be filled in, and the password typed twice the same.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            // Only the name and the first password are checked here. An empty confirmation fails
            // at the mismatch check below.
            if (!NotBlank(txtUsername, txtPassword))
            {
                MessageBox.Show(this, Resources.InitialUser_EmptyPassword, Resources.InitialUser_PasswordError_Title);
                return false;
            }
            if (txtPassword.Text != txtPasswordConfirm.Text)
            {
                MessageBox.Show(this, Resources.InitialUser_MismatchPassword, Resources.InitialUser_PasswordError_Title);
                return false;
            }
            // The name is stored trimmed, but the password is kept exactly as typed, since spaces
            // count as part of it.
            InstallerConfigs.InitialUserUsername = txtUsername.Text.Trim();
            InstallerConfigs.InitialUserPassword = txtPassword.Text;
            return true;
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
            lblTitle = new Label { Location = new System.Drawing.Point(40, 40), Size = new System.Drawing.Size(560, 30) };
            lblPasswordTemp = new Label { Text = Resources.InitialUser_LblPasswordTemp, Location = new System.Drawing.Point(40, 250), Size = new System.Drawing.Size(560, 40) };
            txtUsername = new TextBox { PlaceholderText = "User name", Location = new System.Drawing.Point(40, 100), Size = new System.Drawing.Size(300, 23) };
            txtPassword = new TextBox { PlaceholderText = "Password", UseSystemPasswordChar = true, Location = new System.Drawing.Point(40, 150), Size = new System.Drawing.Size(300, 23) };
            txtPasswordConfirm = new TextBox { PlaceholderText = "Confirm password", UseSystemPasswordChar = true, Location = new System.Drawing.Point(40, 200), Size = new System.Drawing.Size(300, 23) };
            btnBack = new Button { Text = "Back", Location = new System.Drawing.Point(320, 400) };
            btnNext = new Button { Text = "Next", Location = new System.Drawing.Point(415, 400) };
            btnCancel = new Button { Text = "Cancel", Location = new System.Drawing.Point(510, 400) };
            btnBack.Click += BtnBack_Click;
            btnNext.Click += BtnNext_Click;
            btnCancel.Click += BtnCancel_Click;
            SuspendLayout();
            ClientSize = new System.Drawing.Size(640, 460);
            BackgroundImage = Resources.installer_background;
            FormBorderStyle = FormBorderStyle.None;
            Name = "InitialUser";
            Controls.AddRange(new Control[] { lblTitle, lblPasswordTemp, txtUsername, txtPassword, txtPasswordConfirm, btnBack, btnNext, btnCancel });
            ResumeLayout(false);
        }
    }
}
