using System;
using System.Linq;
using System.Windows.Forms;
using Dratavo.Connect.Installer.Common.Services.Cloning;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Restore: lists the machines held in the loaded backup; the chosen one's components are
    /// marked for install (InstallerConfigs.LoadConfigsFromClone).
    /// </summary>
    public class SelectCloneComponents : BaseInstallForm
    {
        private static SelectCloneComponents instance;

        private ListBox lstInstances;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;

        private SelectCloneComponents()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        internal static SelectCloneComponents Instance
        {
            get
            {
                instance ??= new SelectCloneComponents();
                // The backup may have been changed on the previous screen, so the list is rebuilt.
                instance.lstInstances.Items.Clear();
                var machines = ClonePackage.Context.Manifest.ConnectComponents.Select(x => x.MachineName)
                    .Distinct(StringComparer.InvariantCultureIgnoreCase).ToArray();
                instance.lstInstances.Items.AddRange(machines);
                var selected = Array.FindIndex(machines, m => string.Equals(m, InstallerConfigs.SelectedInstanceToRestore ?? Environment.MachineName, StringComparison.InvariantCultureIgnoreCase));
                instance.lstInstances.SelectedIndex = selected >= 0 ? selected : (machines.Length > 0 ? 0 : -1);
                return instance;
            }
        }

        private bool ValidateAndSaveChoices()
        {
            if (lstInstances.SelectedItem is not string machineName)
            {
                MessageBox.Show(this, Resources.SelectComponents_SelectOne, Resources.DRATAVOConnect_Title);
                return false;
            }
            InstallerConfigs.LoadConfigsFromClone(machineName, ClonePackage.Context);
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
            lstInstances = new ListBox { Location = new System.Drawing.Point(40, 80), Size = new System.Drawing.Size(560, 280) };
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
            Name = "SelectCloneComponents";
            Controls.AddRange(new Control[] { lstInstances, btnBack, btnNext, btnCancel });
            ResumeLayout(false);
        }
    }
}
