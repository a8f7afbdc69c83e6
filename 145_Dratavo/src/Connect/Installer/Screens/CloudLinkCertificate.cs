/*
 * A wizard screen where the user picks the folder for the exported token validation certificate. A
 * single lazily created instance is reused, so the text box keeps its value between visits. The
 * constructor builds the controls, styles the navigation buttons and may prefill a default folder.
 * The Browse button can replace that folder. Next accepts the folder only if it exists, stores its
 * full path and a fixed file name in InstallerConfigs, and then moves on through Navigation.
 */
namespace Dratavo.Connect.Installer.Screens
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Windows.Forms;

    using Serilog;

    using Dratavo.Connect.Installer;

    /// <summary>
    /// CloudLink Certificate
    /// </summary>
    public class CloudLinkCertificate : BaseInstallForm
    {
        /// <summary>
        /// Holds the single screen instance. Unlike the cleanup screen, nothing reloads it on later
        /// access.
        /// </summary>
        private static CloudLinkCertificate instance;

        private CloudLinkCertificate()
        {
            // This must run before StyleButton, because the button fields stay null until
            // InitializeComponent assigns them.
            this.InitializeComponent();

            StyleButton(this.btnBack, ButtonTypeEnum.BACK);
            StyleButton(this.btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(this.btnNext, ButtonTypeEnum.NEXT);
            StyleButton(this.btnBrowseToken, ButtonTypeEnum.OTHER);

            var certsDirPath = "C:\\Connect\\certs";
            // Path.GetDirectoryName gives "C:\\Connect", so only the parent folder is checked. If
            // certs itself is missing, the box is still filled and Next rejects that folder.
            if (Directory.Exists(Path.GetDirectoryName(certsDirPath)))
            {
                this.txtTokenCertLocationForExport.Text = certsDirPath;
            }
        }

        internal static CloudLinkCertificate Instance
        {
            get
            {
                instance ??= new();
                return instance;
            }
        }

        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(CloudLinkCertificate));

        private void btnBrowseToken_Click(object sender, EventArgs e)
        {
            // Cancelling the dialog leaves the current text unchanged.
            var folderBrowserDialog = new FolderBrowserDialog();

            if (folderBrowserDialog.ShowDialog() == DialogResult.OK)
            {
                this.txtTokenCertLocationForExport.Text = folderBrowserDialog.SelectedPath;
            }
        }

        /// <summary>
        /// Validate and save Choices
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            try
            {
                // A relative entry such as "certs" resolves against the process working directory.
                // Empty or malformed text makes GetFullPath throw, and the catch below turns that
                // into the same message.
                var path = Path.GetFullPath(txtTokenCertLocationForExport.Text);
                if(!Directory.Exists(path))
                {
                    _ = MessageBox.Show("Specified path is not valid", "Invalid path");
                    return false;
                }

                // The path and file name are written only after the directory check passes, so a
                // rejected entry never reaches InstallerConfigs.
                InstallerConfigs.MsApiTokenSigningCertExportPath = path;
                var filename = "connect-token-validation-cert.pem";
                InstallerConfigs.MsApiTokenSigningCertExportName = filename;

                return true;
            }
            catch (Exception)
            {
                _ = MessageBox.Show("Specified path is not valid", "Invalid path");
                return false;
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
            // Navigation moves forward only when validation returns true. A rejected folder keeps
            // the user on this screen.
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
        /// The form has no border, so these three handlers pass mouse events to the base drag
        /// helpers to let the user move the window.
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
            // Disposes the component container, which owns the tooltip, before the base form is
            // disposed.
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }

            base.Dispose(disposing);
        }

        private IContainer components = null!;
        private Button btnNext = null!;
        private Button btnBack = null!;
        private Button btnCancel = null!;
        private Button btnViewLog = null!;
        private Label label6 = null!;
        private ToolTip toolTipPrefilledInputs = null!;
        private Label cloudLinkLabel = null!;
        private Button btnBrowseToken = null!;
        private TextBox txtTokenCertLocationForExport = null!;
        private Label label8 = null!;

        /// <summary>
        /// Layout and text come from the form's resources. Every click and mouse handler used by
        /// this screen is wired here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(CloudLinkCertificate));
            this.btnViewLog = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnNext = new Button();
            this.label6 = new Label();
            this.toolTipPrefilledInputs = new ToolTip(this.components);
            this.cloudLinkLabel = new Label();
            this.btnBrowseToken = new Button();
            this.txtTokenCertLocationForExport = new TextBox();
            this.label8 = new Label();
            this.SuspendLayout();
            //
            // btnViewLog
            //
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += this.BtnViewLog_Click;
            //
            // btnCancel
            //
            this.btnCancel.BackColor = Color.White;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += this.BtnCancel_Click;
            //
            // btnBack
            //
            this.btnBack.BackColor = Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += this.BtnBack_Click;
            //
            // btnNext
            //
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += this.BtnNext_Click;
            //
            // label6
            //
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = SystemColors.ButtonHighlight;
            this.label6.Name = "label6";
            //
            // cloudLinkLabel
            //
            resources.ApplyResources(this.cloudLinkLabel, "cloudLinkLabel");
            this.cloudLinkLabel.BackColor = SystemColors.HighlightText;
            this.cloudLinkLabel.Name = "cloudLinkLabel";
            //
            // btnBrowseToken
            //
            this.btnBrowseToken.BackColor = Color.LightSeaGreen;
            this.btnBrowseToken.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBrowseToken, "btnBrowseToken");
            this.btnBrowseToken.ForeColor = SystemColors.ButtonHighlight;
            this.btnBrowseToken.Name = "btnBrowseToken";
            this.btnBrowseToken.UseVisualStyleBackColor = false;
            this.btnBrowseToken.Click += btnBrowseToken_Click;
            //
            // txtTokenCertLocationForExport
            //
            resources.ApplyResources(this.txtTokenCertLocationForExport, "txtTokenCertLocationForExport");
            this.txtTokenCertLocationForExport.Name = "txtTokenCertLocationForExport";
            //
            // label8
            //
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = Color.White;
            this.label8.Name = "label8";
            //
            // CloudLinkCertificate
            //
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.btnBrowseToken);
            this.Controls.Add(this.txtTokenCertLocationForExport);
            this.Controls.Add(this.label8);
            this.Controls.Add(this.cloudLinkLabel);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "CloudLinkCertificate";
            this.MouseDown += this.OnMouseDown;
            this.MouseMove += this.OnMouseMove;
            this.MouseUp += this.OnMouseUp;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
