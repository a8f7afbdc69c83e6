/*
 * Disk-space warning screen of the installer wizard. It is one form instance, created on first
 * access, that re-runs SpaceCheckHelper against InstallerConfigs each time ShouldWarnUser is
 * called and writes any shortfall into its red status label. Callers call ShouldWarnUser before
 * showing the screen. The user can then go back, cancel through the exit prompt, or continue with
 * the Next-styled button. The form has no border, so mouse handlers wired in InitializeComponent
 * let the user drag it.
 */
using System;
using System.Windows.Forms;

using Serilog;
using System.Globalization;
using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    public class Warning : BaseInstallForm
    {
        /// <summary>
        /// Tags this screen's log entries with Warning as the source context.
        /// </summary>
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(Warning));
        private static Warning instance;

        private bool silentExit = false;
        private string? setupMethod;
        private InstallerStatus installerStatus;

        private System.ComponentModel.IContainer components;
        private Button btnFinish;
        private Button btnCancel;
        private Button btnBack;
        private Label lblStatus;
        private Label label1;
        private Label lblAdditionalStatusMessage;

        private Warning()
        {
            InitializeComponent();

            // StyleButton must run after InitializeComponent, which creates the buttons; btnFinish
            // takes the NEXT style.
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnFinish, ButtonTypeEnum.NEXT);
        }

        /// <summary>
        /// Returns false when the target drive lacks space. Only then does it log the message and
        /// show it in lblStatus. The resource format gets the available space first and the
        /// required space second.
        /// </summary>
        private bool CheckIfSufficientSpaceAvailable()
        {
            var spaceCheck = SpaceCheckHelper.CheckIfSufficientSpaceAvailable(InstallerConfigs);
            if (!spaceCheck.HasEnoughSpace)
            {
                // The first shortfall is reported: app files drive first, then the database drive.
                var (availableSpaceStr, installSpaceStr) = spaceCheck.EnoughSpaceForAppFiles
                    ? (spaceCheck.AvailableDbSpaceAsString, spaceCheck.RequiredDbSpaceAsString)
                    : (spaceCheck.AvailableAppFilesSpaceAsString, spaceCheck.RequiredAppFilesSpaceAsString);
                var statusMsg = string.Format(
                    CultureInfo.CurrentCulture,
                    Resources.Warning_Not_Enough_Disk_Space,
                    availableSpaceStr,
                    installSpaceStr);
                Log.Error(statusMsg);
                lblStatus.Text = statusMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// True means the drive lacks space. Each call re-runs the check and refreshes lblStatus,
        /// so call it before showing this screen. A passing check leaves the previous label text.
        /// </summary>
        internal bool ShouldWarnUser()
        {
            return !CheckIfSufficientSpaceAvailable();
        }

        /// <summary>
        /// Created on first access and reused afterwards.
        /// </summary>
        internal static Warning Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new Warning();
                }
                return instance;
            }
        }

        /// <summary>
        /// Moves on without re-checking space, so continuing accepts the warning.
        /// </summary>
        private async void BtnFinish_Click(object sender, EventArgs e)
        {
            Navigation.Next(this);
        }

        private void BtnBack_Click(object sender, EventArgs e)
            => Navigation.Back(this);

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // When silentExit is set, the exit skips MaybeExit.
            if (silentExit || MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The border is removed in InitializeComponent, so these three handlers pass mouse events
        /// to the base form's drag helpers, letting the user move the window by its body.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) =>
            MouseDownDrag(sender, e);

        private void OnMouseMove(object sender, MouseEventArgs e) =>
            MouseMoveDrag(sender, e);

        private void OnMouseUp(object sender, MouseEventArgs e) =>
            MouseUpDrag(sender, e);

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on a managed dispose and only if it was created;
            // base.Dispose then releases the form itself.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls and applies their localized layout from the form's resources. It
        /// wires the button clicks and mouse drag handlers, then adds the controls to the form.
        /// Layout stays suspended until all controls are added.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Warning));
            btnBack = new Button();
            btnCancel = new Button();
            btnFinish = new Button();
            lblStatus = new Label();
            lblAdditionalStatusMessage = new Label();
            label1 = new Label();
            SuspendLayout();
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
            // btnFinish
            // 
            btnFinish.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(btnFinish, "btnFinish");
            btnFinish.FlatAppearance.BorderSize = 0;
            btnFinish.ForeColor = System.Drawing.Color.White;
            btnFinish.Name = "btnFinish";
            btnFinish.UseVisualStyleBackColor = false;
            btnFinish.Click += BtnFinish_Click;
            // 
            // lblStatus
            // 
            resources.ApplyResources(lblStatus, "lblStatus");
            lblStatus.ForeColor = System.Drawing.Color.Red;
            lblStatus.Name = "lblStatus";
            // 
            // lblAdditionalStatusMessage
            // 
            resources.ApplyResources(lblAdditionalStatusMessage, "lblAdditionalStatusMessage");
            lblAdditionalStatusMessage.ForeColor = System.Drawing.Color.FromArgb(225, 58, 70);
            lblAdditionalStatusMessage.Name = "lblAdditionalStatusMessage";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = System.Drawing.Color.Transparent;
            label1.Image = Resources.finished;
            label1.Name = "label1";
            // 
            // Warning
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(label1);
            Controls.Add(lblStatus);
            Controls.Add(lblAdditionalStatusMessage);
            Controls.Add(btnBack);
            Controls.Add(btnCancel);
            Controls.Add(btnFinish);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "Warning";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
