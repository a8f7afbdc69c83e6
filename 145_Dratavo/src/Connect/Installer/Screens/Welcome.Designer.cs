namespace Dratavo.Connect.Installer.Screens
{
    partial class Welcome
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer? components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Welcome));
            btnNext = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            label1 = new System.Windows.Forms.Label();
            btnViewLog = new System.Windows.Forms.Button();
            rbInstall = new System.Windows.Forms.RadioButton();
            rbUpdate = new System.Windows.Forms.RadioButton();
            rbUninstall = new System.Windows.Forms.RadioButton();
            lblStatusDetail = new System.Windows.Forms.Label();
            lblVer = new System.Windows.Forms.Label();
            toolTip1 = new System.Windows.Forms.ToolTip(components);
            rbBackupMain = new System.Windows.Forms.RadioButton();
            rbBackupOther = new System.Windows.Forms.RadioButton();
            rbRestore = new System.Windows.Forms.RadioButton();
            rbFailoverInstall = new System.Windows.Forms.RadioButton();
            rbFailoverUpdateConfig = new System.Windows.Forms.RadioButton();
            rbChangeDbConnStr = new System.Windows.Forms.RadioButton();
            repairDtdBtn = new System.Windows.Forms.RadioButton();
            OptionPanel = new System.Windows.Forms.FlowLayoutPanel();
            OptionPanel.SuspendLayout();
            SuspendLayout();
            // 
            // btnNext
            // 
            btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = System.Drawing.Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = false;
            btnNext.Click += BtnNext_Click;
            // 
            // btnCancel
            // 
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = false;
            btnCancel.Click += BtnCancel_Click;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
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
            // rbInstall
            // 
            resources.ApplyResources(rbInstall, "rbInstall");
            rbInstall.Checked = true;
            rbInstall.Name = "rbInstall";
            rbInstall.TabStop = true;
            rbInstall.UseVisualStyleBackColor = true;
            // 
            // rbUpdate
            // 
            resources.ApplyResources(rbUpdate, "rbUpdate");
            rbUpdate.Name = "rbUpdate";
            rbUpdate.TabStop = true;
            rbUpdate.UseVisualStyleBackColor = true;
            // 
            // rbUninstall
            // 
            resources.ApplyResources(rbUninstall, "rbUninstall");
            rbUninstall.Name = "rbUninstall";
            rbUninstall.TabStop = true;
            rbUninstall.UseVisualStyleBackColor = true;
            // 
            // lblStatusDetail
            // 
            resources.ApplyResources(lblStatusDetail, "lblStatusDetail");
            lblStatusDetail.Name = "lblStatusDetail";
            // 
            // lblVer
            // 
            resources.ApplyResources(lblVer, "lblVer");
            lblVer.ForeColor = System.Drawing.SystemColors.ControlDark;
            lblVer.Image = Properties.Resources.installer_background;
            lblVer.Name = "lblVer";
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 60000;
            toolTip1.InitialDelay = 500;
            toolTip1.ReshowDelay = 100;
            // 
            // rbBackupMain
            // 
            resources.ApplyResources(rbBackupMain, "rbBackupMain");
            rbBackupMain.Name = "rbBackupMain";
            rbBackupMain.TabStop = true;
            toolTip1.SetToolTip(rbBackupMain, resources.GetString("rbBackupMain.ToolTip"));
            rbBackupMain.UseVisualStyleBackColor = true;
            // 
            // rbBackupOther
            // 
            resources.ApplyResources(rbBackupOther, "rbBackupOther");
            rbBackupOther.Name = "rbBackupOther";
            rbBackupOther.TabStop = true;
            toolTip1.SetToolTip(rbBackupOther, resources.GetString("rbBackupOther.ToolTip"));
            rbBackupOther.UseVisualStyleBackColor = true;
            // 
            // rbRestore
            // 
            resources.ApplyResources(rbRestore, "rbRestore");
            rbRestore.Name = "rbRestore";
            rbRestore.TabStop = true;
            rbRestore.UseVisualStyleBackColor = true;
            // 
            // rbFailoverInstall
            // 
            resources.ApplyResources(rbFailoverInstall, "rbFailoverInstall");
            rbFailoverInstall.Name = "rbFailoverInstall";
            rbFailoverInstall.TabStop = true;
            rbFailoverInstall.UseVisualStyleBackColor = true;
            // 
            // rbFailoverUpdateConfig
            // 
            resources.ApplyResources(rbFailoverUpdateConfig, "rbFailoverUpdateConfig");
            rbFailoverUpdateConfig.Name = "rbFailoverUpdateConfig";
            rbFailoverUpdateConfig.TabStop = true;
            rbFailoverUpdateConfig.UseVisualStyleBackColor = true;
            // 
            // rbChangeDbConnStr
            // 
            resources.ApplyResources(rbChangeDbConnStr, "rbChangeDbConnStr");
            rbChangeDbConnStr.Name = "rbChangeDbConnStr";
            rbChangeDbConnStr.TabStop = true;
            rbChangeDbConnStr.UseVisualStyleBackColor = true;
            // 
            // repairDtdBtn
            // 
            resources.ApplyResources(repairDtdBtn, "repairDtdBtn");
            repairDtdBtn.Name = "repairDtdBtn";
            repairDtdBtn.TabStop = true;
            repairDtdBtn.UseVisualStyleBackColor = true;
            // 
            // OptionPanel
            // 
            resources.ApplyResources(OptionPanel, "OptionPanel");
            OptionPanel.Controls.Add(rbInstall);
            OptionPanel.Controls.Add(rbUpdate);
            OptionPanel.Controls.Add(rbUninstall);
            OptionPanel.Controls.Add(rbFailoverInstall);
            OptionPanel.Controls.Add(repairDtdBtn);
            OptionPanel.Controls.Add(rbBackupMain);
            OptionPanel.Controls.Add(rbBackupOther);
            OptionPanel.Controls.Add(rbRestore);
            OptionPanel.Name = "OptionPanel";
            // 
            // Welcome
            // 
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            Controls.Add(OptionPanel);
            Controls.Add(rbChangeDbConnStr);
            Controls.Add(rbFailoverUpdateConfig);
            Controls.Add(lblVer);
            Controls.Add(lblStatusDetail);
            Controls.Add(btnViewLog);
            Controls.Add(label1);
            Controls.Add(btnCancel);
            Controls.Add(btnNext);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            Name = "Welcome";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            OptionPanel.ResumeLayout(false);
            OptionPanel.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.RadioButton rbInstall;
        private System.Windows.Forms.RadioButton rbUpdate;
        private System.Windows.Forms.RadioButton rbUninstall;
        private System.Windows.Forms.Label lblStatusDetail;
        private System.Windows.Forms.Label lblVer;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.RadioButton rbFailoverInstall;
        private System.Windows.Forms.RadioButton rbFailoverUpdateConfig;
        private System.Windows.Forms.RadioButton rbChangeDbConnStr;
        private System.Windows.Forms.RadioButton repairDtdBtn;
        private System.Windows.Forms.FlowLayoutPanel OptionPanel;
        private System.Windows.Forms.RadioButton rbBackupMain;
        private System.Windows.Forms.RadioButton rbBackupOther;
        private System.Windows.Forms.RadioButton rbRestore;
    }
}
