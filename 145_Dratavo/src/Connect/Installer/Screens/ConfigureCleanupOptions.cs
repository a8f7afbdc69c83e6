/*
 * A wizard screen for uninstall cleanup choices. It holds one panel for the trust store and one
 * for File Store files, and a panel is shown only when InstallerConfigs.ServiceConfigs has that
 * service with Install set. Each read of Instance reruns Refresh, which loads the checkboxes from
 * InstallerConfigs. When File Store cleanup is allowed, it also asks the database for the root
 * folder to show in the label. Next writes back only the values of visible panels.
 */
namespace Dratavo.Connect.Installer.Screens
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    using Dratavo.Connect.Common;
    using Dratavo.Connect.Common.Installer;
    using Dratavo.Connect.Installer.Common;

    /// <summary>
    /// Cleanup options screen
    /// </summary>
    public class ConfigureCleanupOptions : BaseInstallForm
    {
        /// <summary>
        /// Holds the single screen instance. Refresh resyncs it on every access.
        /// </summary>
        private static ConfigureCleanupOptions instance;

        private ConfigureCleanupOptions()
        {
            this.InitializeComponent();

            StyleButton(this.btnBack, ButtonTypeEnum.BACK);
            StyleButton(this.btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(this.btnNext, ButtonTypeEnum.NEXT);
        }

        internal static ConfigureCleanupOptions Instance
        {
            get
            {
                instance ??= new();
                // Running Refresh on each access lets changes made on earlier screens show here,
                // such as installing or not installing a service.
                Refresh(instance);

                return instance;
            }
        }

        /// <summary>
        /// Validate and save Choices
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            // A hidden panel's checkbox is skipped, so its InstallerConfigs value stays as it was.
            if (this.msPanel.Visible)
            {
                InstallerConfigs.RootCertificateTrustStoreCleanUp = this.cbCleanTrustStore.Checked;
            }

            if (this.fsPanel.Visible)
            {
                InstallerConfigs.RemoveFsStoredFilesIfPossible = this.cbFilesFromFileSystem.Checked;
            }

            // There is nothing to reject, so Next always proceeds.
            return true;
        }

        static void Refresh(ConfigureCleanupOptions instance)
        {
            // Both panels are hidden first so a service that is no longer installed loses its
            // panel when Refresh runs again.
            instance.msPanel.Visible = false;
            instance.fsPanel.Visible = false;

            // Both conditions must hold: the key must exist and its Install flag must be true. A
            // missing key hides the panel just as Install = false does.
            if (InstallerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTMS, out ServiceConfig? config) && config.Install)
            {
                instance.msPanel.Visible = true;
                instance.cbCleanTrustStore.Checked = InstallerConfigs.RootCertificateTrustStoreCleanUp;
            }
            if (InstallerConfigs.ServiceConfigs.TryGetValue(ServiceNamesEnum.SOTICONNECTFSS, out config) && config.Install)
            {
                instance.fsPanel.Visible = true;
                // When CanDoFsCleanup is false, the checkbox is forced off and disabled, so Next
                // saves false for File Store removal.
                if (CanDoFsCleanup)
                {
                    instance.cbFilesFromFileSystem.Checked = InstallerConfigs.RemoveFsStoredFilesIfPossible;
                    var rootFolder = instance.GetFileStoreFilesLocation();
                    // A null result, including a failed database query, leaves the label's
                    // existing text in place.
                    if (rootFolder != null)
                    {
                        instance.lblFsCleanupInfo.Text =
                            "Check the box below to delete File Store files from the system as a part of the uninstallation. " +
                            $"The files are located at {rootFolder}";
                    }
                }
                else
                {
                    instance.cbFilesFromFileSystem.Checked = false;
                    instance.cbFilesFromFileSystem.Enabled = false;
                    instance.lblFsCleanupInfo.Text =
                        "Unable to remove File Store files. " +
                        "Your setup has other active FS instances that may be using them.";
                }
            }
        }

        string? GetFileStoreFilesLocation()
        {
            var config = InstallerConfigs;

            try
            {
                // Builds a legacy connection string to the DratavoConnectFileStoreService database
                // from the SQL settings in InstallerConfigs, then reads the RootFolderName setting
                // from it.
                return SQLHelperSync.GetApplicationConfigFromDb(
                    SQLHelper.BuildSQLConnectionStringLegacy(
                        config.SQLIntegratedSecurity,
                        config.SQLServerHost,
                        "DratavoConnectFileStoreService",
                        config.SQLUsername,
                        config.SQLPassword,
                        null).sqlconnectionstring,
                    "RootFolderName");
            }
            catch
            {
                // Any failure, such as an unreachable server or bad credentials, yields null
                // instead of an error.
                return null;
            }
        }

        #region EVENT HANDLERS

        private void BtnViewLog_Click(object? sender, EventArgs e)
        {
            this.ViewLog();
        }

        /// <summary>
        /// Back button click event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void BtnBack_Click(object? sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Next button click event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void BtnNext_Click(object? sender, EventArgs e)
        {
            // ValidateAndSaveChoices always returns true, so this saves the choices and moves on.
            if (this.ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        /// <summary>
        /// Cancel button click event
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="e">EventArgs</param>
        private void BtnCancel_Click(object? sender, EventArgs e)
        {
            // The application closes only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The form has no border, so mouse events go to the base drag helpers to let the user move
        /// the window.
        /// </summary>
        private void OnMouseDown(object? sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        private void OnMouseMove(object? sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        private void OnMouseUp(object? sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

        #endregion EVENT HANDLERS

        /// <summary>
        /// Cleanup
        /// </summary>
        /// <param name="disposing">To dispose or not</param>
        protected override void Dispose(bool disposing)
        {
            // Disposes the component container, when one exists, before the base form is disposed.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }
        private IContainer components = null!;
        private Button btnNext = null!;
        private Button btnCancel = null!;
        private Button btnBack = null!;
        private Button btnViewLog = null!;
        private Label label5 = null!;
        private CheckBox cbFilesFromFileSystem = null!;
        private Label lblFsCleanupInfo = null!;
        private FlowLayoutPanel flowLayoutPanel1 = null!;
        private Panel fsPanel = null!;
        private Panel msPanel = null!;
        private Label label2 = null!;
        private CheckBox cbCleanTrustStore = null!;
        private Label label1 = null!;

        /// <summary>
        /// Both checkboxes start checked. The two panels sit in a flow layout, so hiding the trust
        /// store panel lets the File Store panel move up into its place.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(ConfigureCleanupOptions));
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnViewLog = new Button();
            this.label5 = new Label();
            this.cbFilesFromFileSystem = new CheckBox();
            this.lblFsCleanupInfo = new Label();
            this.flowLayoutPanel1 = new FlowLayoutPanel();
            this.msPanel = new Panel();
            this.label2 = new Label();
            this.cbCleanTrustStore = new CheckBox();
            this.fsPanel = new Panel();
            this.label1 = new Label();
            this.flowLayoutPanel1.SuspendLayout();
            this.msPanel.SuspendLayout();
            this.fsPanel.SuspendLayout();
            this.SuspendLayout();
            //
            // btnNext
            //
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += this.BtnNext_Click;
            //
            // btnCancel
            //
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += this.BtnCancel_Click;
            //
            // btnBack
            //
            this.btnBack.BackColor = Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += this.BtnBack_Click;
            //
            // btnViewLog
            //
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.Cursor = Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += this.BtnViewLog_Click;
            //
            // label5
            //
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = SystemColors.ButtonHighlight;
            this.label5.Name = "label5";
            //
            // cbFilesFromFileSystem
            //
            resources.ApplyResources(this.cbFilesFromFileSystem, "cbFilesFromFileSystem");
            this.cbFilesFromFileSystem.Checked = true;
            this.cbFilesFromFileSystem.CheckState = CheckState.Checked;
            this.cbFilesFromFileSystem.Name = "cbFilesFromFileSystem";
            this.cbFilesFromFileSystem.UseVisualStyleBackColor = true;
            //
            // lblFsCleanupInfo
            //
            resources.ApplyResources(this.lblFsCleanupInfo, "lblFsCleanupInfo");
            this.lblFsCleanupInfo.Name = "lblFsCleanupInfo";
            //
            // flowLayoutPanel1
            //
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.Controls.Add(this.msPanel);
            this.flowLayoutPanel1.Controls.Add(this.fsPanel);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            //
            // msPanel
            //
            this.msPanel.Controls.Add(this.label2);
            this.msPanel.Controls.Add(this.cbCleanTrustStore);
            resources.ApplyResources(this.msPanel, "msPanel");
            this.msPanel.Name = "msPanel";
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = SystemColors.ButtonHighlight;
            this.label2.Name = "label2";
            //
            // cbCleanTrustStore
            //
            resources.ApplyResources(this.cbCleanTrustStore, "cbCleanTrustStore");
            this.cbCleanTrustStore.Checked = true;
            this.cbCleanTrustStore.CheckState = CheckState.Checked;
            this.cbCleanTrustStore.Name = "cbCleanTrustStore";
            this.cbCleanTrustStore.UseVisualStyleBackColor = true;
            //
            // fsPanel
            //
            this.fsPanel.Controls.Add(this.label5);
            this.fsPanel.Controls.Add(this.cbFilesFromFileSystem);
            this.fsPanel.Controls.Add(this.lblFsCleanupInfo);
            resources.ApplyResources(this.fsPanel, "fsPanel");
            this.fsPanel.Name = "fsPanel";
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = SystemColors.ButtonHighlight;
            this.label1.Name = "label1";
            //
            // ConfigureCleanupOptions
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = Properties.Resources.installer_background;
            this.Controls.Add(this.label1);
            this.Controls.Add(this.flowLayoutPanel1);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.ForeColor = SystemColors.ControlText;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigureCleanupOptions";
            this.MouseDown += this.OnMouseDown;
            this.MouseMove += this.OnMouseMove;
            this.MouseUp += this.OnMouseUp;
            this.flowLayoutPanel1.ResumeLayout(false);
            this.msPanel.ResumeLayout(false);
            this.msPanel.PerformLayout();
            this.fsPanel.ResumeLayout(false);
            this.fsPanel.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
