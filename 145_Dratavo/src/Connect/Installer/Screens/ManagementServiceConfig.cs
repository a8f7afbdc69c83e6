using System;
using System.Windows.Forms;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Asks for the Management Service host names: the Connect (cluster) FQDN users browse to and
    /// this instance's FQDN; on a failover install also whether it is installed as a migration.
    /// </summary>
    public class ManagementServiceConfig : BaseInstallForm
    {
        private static ManagementServiceConfig instance;

        private TextBox txtClusterHostName;
        private TextBox txtInstanceHostName;
        private CheckBox cbInstallAsMigration;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;

        private ManagementServiceConfig()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        internal static ManagementServiceConfig Instance
        {
            get
            {
                // The boxes are filled from configuration only when the screen is first built, so
                // edits survive going back and forth.
                if (instance == null)
                {
                    instance = new ManagementServiceConfig();
                    instance.txtClusterHostName.Text = InstallerConfigs.ClusterHostName;
                    instance.txtInstanceHostName.Text = InstallerConfigs.InstanceHostName;
                }
                // Visibility is recomputed on every access because the setup method can change
                // between visits.
                instance.cbInstallAsMigration.Visible = InstallerConfigs.SetupMethod == InstallMode.FailoverInstall;
                return instance;
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // Both names are required. Nothing beyond blankness is checked.
            if (!NotBlank(txtClusterHostName, txtInstanceHostName))
            {
                MessageBox.Show(this, Resources.HostName_BlankHostName_Error, Resources.HostName_BlankHostName_Title);
                return false;
            }
            InstallerConfigs.ClusterHostName = txtClusterHostName.Text.Trim();
            InstallerConfigs.InstanceHostName = txtInstanceHostName.Text.Trim();
            // A hidden checkbox counts as unchecked, so a tick left from an earlier failover visit
            // is not carried into other modes.
            InstallerConfigs.FailoverConfigInstallAsMigration = cbInstallAsMigration.Visible && cbInstallAsMigration.Checked;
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
            txtClusterHostName = new TextBox { PlaceholderText = Resources.HostNameConnect, Location = new System.Drawing.Point(40, 100), Size = new System.Drawing.Size(400, 23) };
            txtInstanceHostName = new TextBox { PlaceholderText = "Instance FQDN", Location = new System.Drawing.Point(40, 150), Size = new System.Drawing.Size(400, 23) };
            cbInstallAsMigration = new CheckBox { Text = Resources.ManagementService_InstallAsMigration_Info, Location = new System.Drawing.Point(40, 200), Size = new System.Drawing.Size(560, 40) };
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
            Name = "ManagementServiceConfig";
            Controls.AddRange(new Control[] { txtClusterHostName, txtInstanceHostName, cbInstallAsMigration, btnBack, btnNext, btnCancel });
            ResumeLayout(false);
        }
    }
}
