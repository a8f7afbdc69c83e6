using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dratavo.Connect.Installer.Screens
{
    partial class BackupFinal
    {
        private IContainer components = null;
        private Button btnFinish;
        private Button btnCancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(BackupFinal));
            btnCancel = new Button();
            btnFinish = new Button();
            lblStatus = new Label();
            btnViewLog = new Button();
            lblTitle = new Label();
            folderLink = new LinkLabel();
            txtBackupPath = new TextBox();
            txtPassword = new TextBox();
            txtWarnings = new TextBox();
            lblSummary = new Label();
            SuspendLayout();
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnFinish
            // 
            btnFinish.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnFinish, "btnFinish");
            btnFinish.FlatAppearance.BorderSize = 0;
            btnFinish.ForeColor = Color.White;
            btnFinish.Name = "btnFinish";
            btnFinish.UseVisualStyleBackColor = false;
            btnFinish.Click += BtnFinish_Click;
            // 
            // lblStatus
            // 
            resources.ApplyResources(lblStatus, "lblStatus");
            lblStatus.Name = "lblStatus";
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // lblTitle
            // 
            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.Name = "lblTitle";
            // 
            // folderLink
            // 
            resources.ApplyResources(folderLink, "folderLink");
            folderLink.Name = "folderLink";
            folderLink.TabStop = true;
            folderLink.Click += LaunchBackupDir;
            // 
            // txtBackupPath
            // 
            txtBackupPath.BackColor = SystemColors.ControlLightLight;
            txtBackupPath.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtBackupPath, "txtBackupPath");
            txtBackupPath.Name = "txtBackupPath";
            txtBackupPath.ReadOnly = true;
            // 
            // txtPassword
            // 
            txtPassword.BackColor = SystemColors.ControlLightLight;
            txtPassword.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtPassword, "txtPassword");
            txtPassword.Name = "txtPassword";
            txtPassword.ReadOnly = true;
            // 
            // txtWarnings
            // 
            txtWarnings.BackColor = SystemColors.ControlLightLight;
            txtWarnings.BorderStyle = BorderStyle.None;
            resources.ApplyResources(txtWarnings, "txtWarnings");
            txtWarnings.ForeColor = Color.DarkOrange;
            txtWarnings.Name = "txtWarnings";
            txtWarnings.ReadOnly = true;
            // 
            // lblSummary
            // 
            resources.ApplyResources(lblSummary, "lblSummary");
            lblSummary.Name = "lblSummary";
            // 
            // BackupFinal
            // 
            AutoScaleMode = AutoScaleMode.None;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(lblSummary);
            Controls.Add(txtWarnings);
            Controls.Add(txtPassword);
            Controls.Add(txtBackupPath);
            Controls.Add(lblTitle);
            Controls.Add(btnViewLog);
            Controls.Add(lblStatus);
            Controls.Add(btnCancel);
            Controls.Add(btnFinish);
            Controls.Add(folderLink);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "BackupFinal";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
