/*
 * A borderless wizard screen, kept as a single lazily created instance, that shows the build
 * version and offers install, update or uninstall. Its constructor reads embedded build info into
 * the version label and its tooltip. It then looks for services with the configured name prefix to
 * decide which radio buttons are enabled and which is preselected. Next stores the chosen mode in
 * InstallerConfigs.SetupMethod before handing off to Navigation. The mouse handlers forward to
 * base-class drag helpers so the window can be moved without a title bar.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Properties;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class Welcome : BaseInstallForm
    {
        private const string BUILDINFOFILENAME = "BuildInfo.txt";

        /// <summary>
        /// Singleton instance
        /// </summary>
        static Welcome instance;

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Installer");

        private ToolTip toolTip;

        /// <summary>
        /// Constructor
        /// </summary>
        private Welcome()
        {
            InitializeComponent();
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            lblStatusDetail.Text = string.Empty;

            lblVer.Text = string.Empty;
            // This tooltip must exist before ExtractAndDisplayBuildVersion runs, because that
            // method attaches the raw build text to lblVer through it. The 25 second AutoPopDelay
            // leaves time to read that text.
            toolTip = new ToolTip { AutoPopDelay = 25000, ShowAlways = true, InitialDelay = 5000, ReshowDelay = 200, UseAnimation = true };

            ExtractAndDisplayBuildVersion();

            // The check runs only once per instance, so services added or removed later are not
            // seen again on this screen.
            DetectCurrentlyInstalledComponents();
        }

        /// <summary>
        /// Provides access to the singleton instance
        /// </summary>
        internal static Welcome Instance
        {
            get
            {
                // The instance is created on first access and reused afterwards, so the
                // constructor's version and service checks happen only once.
                if (instance == null)
                {
                    instance = new Welcome();
                }

                return instance;
            }
        }


        private void ExtractAndDisplayBuildVersion()
        {
            BuildInfo buildInfo = InstallerConfigs.EmbeddedResources.GetBuildInfoParsed();

            lblVer.Text = string.Format(CultureInfo.CurrentCulture, Resources.Welcome_Version, buildInfo.GetProductVersionForDisplay());
            string versionRawMessage = InstallerConfigs.EmbeddedResources.GetBuildInfoRaw();
            Log.Debug("Build Info: " + versionRawMessage);
            toolTip.SetToolTip(this.lblVer, versionRawMessage);
        }

        private void DetectCurrentlyInstalledComponents()
        {
            List<string> foundServices = Common.InstallStatusChecker.CheckForInstalledServices(InstallerConfigs.ServiceNamePrefix);

            // Finding even one matching service disables Install and preselects Update. Finding
            // none leaves Install as the only enabled choice.
            if (foundServices.Count > 0)
            {
                lblStatusDetail.Text = Resources.Welcome_FoundExistComponent;
                rbInstall.Enabled = false;
                rbUpdate.Enabled = true;
                rbUninstall.Enabled = true;

                rbUpdate.Checked = true;
            }
            else
            {
                lblStatusDetail.Text = Resources.Welcome_NotInstalledConnect;
                rbInstall.Enabled = true;
                rbUpdate.Enabled = false;
                rbUninstall.Enabled = false;

                rbInstall.Checked = true;
            }
        }

        private bool ValidateAndSaveChoices()
        {
            // One button is always preselected by DetectCurrentlyInstalledComponents. If none were
            // checked, SetupMethod would keep its earlier value.
            if (rbInstall.Checked)
            {
                InstallerConfigs.SetupMethod = InstallMode.Install;
            }
            else if (rbUninstall.Checked)
            {
                InstallerConfigs.SetupMethod = InstallMode.Uninstall;
            }
            else if (rbUpdate.Checked)
            {
                InstallerConfigs.SetupMethod = InstallMode.Update;
            }

            Log.Debug(string.Format("Chosen Setup Method: {0}", InstallerConfigs.SetupMethod));

            // There is no failing path, so Next always navigates.
            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when MaybeExit returns true; otherwise the screen stays
            // open.
            if(MaybeExit(this))
            {
                Application.Exit();
            }
        }

        #region Handles Window Dragging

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

        #endregion
    }
}
