namespace Dratavo.Connect.Installer.Screens
{
    partial class ConfigurePABase
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtLSport;
        private System.Windows.Forms.TextBox txtLSip;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtMSport;
        private System.Windows.Forms.TextBox txtMSip;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.Button btnTestAsStandalone;
        private System.Windows.Forms.RadioButton rbAsStandalone;
        private System.Windows.Forms.RadioButton rbAsCluster;
        private System.Windows.Forms.Label lblInstallPaAs;
        private System.Windows.Forms.TextBox txtPaName;
        private System.Windows.Forms.Label lblPaName;
        private System.Windows.Forms.Label labelTitle;
        private System.Windows.Forms.Label labelSubtitle;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanelInstallPaAsRadioButtons;
        private System.Windows.Forms.Panel panelMs;
        private System.Windows.Forms.Panel panelLs;
        private System.Windows.Forms.Panel panelPaName;
        public System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;
        private System.Windows.Forms.Panel panelMsWhenClustered;
        private System.Windows.Forms.Button btnTestAsCluster;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.TextBox txtClientId;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.TextBox txtClientSecret;
        private System.Windows.Forms.TextBox txtUserName;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.TextBox txtUserPassword;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePABase));
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLSport = new System.Windows.Forms.TextBox();
            this.txtLSip = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtMSport = new System.Windows.Forms.TextBox();
            this.txtMSip = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.btnTestAsStandalone = new System.Windows.Forms.Button();
            this.rbAsStandalone = new System.Windows.Forms.RadioButton();
            this.rbAsCluster = new System.Windows.Forms.RadioButton();
            this.lblInstallPaAs = new System.Windows.Forms.Label();
            this.txtPaName = new System.Windows.Forms.TextBox();
            this.lblPaName = new System.Windows.Forms.Label();
            this.labelTitle = new System.Windows.Forms.Label();
            this.labelSubtitle = new System.Windows.Forms.Label();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.flowLayoutPanelInstallPaAsRadioButtons = new System.Windows.Forms.FlowLayoutPanel();
            this.panelMs = new System.Windows.Forms.Panel();
            this.panelMsWhenClustered = new System.Windows.Forms.Panel();
            this.btnTestAsCluster = new System.Windows.Forms.Button();
            this.label13 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.txtClientId = new System.Windows.Forms.TextBox();
            this.label16 = new System.Windows.Forms.Label();
            this.txtClientSecret = new System.Windows.Forms.TextBox();
            this.txtUserName = new System.Windows.Forms.TextBox();
            this.label15 = new System.Windows.Forms.Label();
            this.txtUserPassword = new System.Windows.Forms.TextBox();
            this.panelLs = new System.Windows.Forms.Panel();
            this.panelPaName = new System.Windows.Forms.Panel();
            this.flowLayoutPanelMain.SuspendLayout();
            this.flowLayoutPanelInstallPaAsRadioButtons.SuspendLayout();
            this.panelMs.SuspendLayout();
            this.panelMsWhenClustered.SuspendLayout();
            this.panelLs.SuspendLayout();
            this.panelPaName.SuspendLayout();
            this.SuspendLayout();
            //
            // btnViewLog
            //
            this.btnViewLog.BackColor = System.Drawing.Color.White;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new System.EventHandler(this.BtnViewLog_Click);
            //
            // btnCancel
            //
            this.btnCancel.BackColor = System.Drawing.Color.White;
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            //
            // btnBack
            //
            this.btnBack.BackColor = System.Drawing.Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            //
            // btnNext
            //
            this.btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            //
            // label3
            //
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            //
            // txtLSport
            //
            resources.ApplyResources(this.txtLSport, "txtLSport");
            this.txtLSport.Name = "txtLSport";
            //
            // txtLSip
            //
            resources.ApplyResources(this.txtLSip, "txtLSip");
            this.txtLSip.Name = "txtLSip";
            //
            // label4
            //
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label4.Name = "label4";
            //
            // label2
            //
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label2.Name = "label2";
            //
            // txtMSport
            //
            resources.ApplyResources(this.txtMSport, "txtMSport");
            this.txtMSport.Name = "txtMSport";
            //
            // txtMSip
            //
            resources.ApplyResources(this.txtMSip, "txtMSip");
            this.txtMSip.Name = "txtMSip";
            //
            // label1
            //
            resources.ApplyResources(this.label1, "label1");
            this.label1.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label1.Name = "label1";
            //
            // label6
            //
            resources.ApplyResources(this.label6, "label6");
            this.label6.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label6.Name = "label6";
            //
            // label7
            //
            resources.ApplyResources(this.label7, "label7");
            this.label7.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label7.Name = "label7";
            //
            // label8
            //
            resources.ApplyResources(this.label8, "label8");
            this.label8.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label8.Name = "label8";
            //
            // label9
            //
            resources.ApplyResources(this.label9, "label9");
            this.label9.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label9.Name = "label9";
            //
            // btnTestAsStandalone
            //
            this.btnTestAsStandalone.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnTestAsStandalone, "btnTestAsStandalone");
            this.btnTestAsStandalone.FlatAppearance.BorderSize = 0;
            this.btnTestAsStandalone.ForeColor = System.Drawing.Color.White;
            this.btnTestAsStandalone.Name = "btnTestAsStandalone";
            this.btnTestAsStandalone.UseVisualStyleBackColor = false;
            this.btnTestAsStandalone.Click += new System.EventHandler(this.BtnTest_Click);
            //
            // rbAsStandalone
            //
            resources.ApplyResources(this.rbAsStandalone, "rbAsStandalone");
            this.rbAsStandalone.Checked = true;
            this.rbAsStandalone.Name = "rbAsStandalone";
            this.rbAsStandalone.TabStop = true;
            this.rbAsStandalone.UseVisualStyleBackColor = true;
            this.rbAsStandalone.CheckedChanged += new System.EventHandler(this.OnClusterRoleCheckedChanged);
            //
            // rbAsCluster
            //
            resources.ApplyResources(this.rbAsCluster, "rbAsCluster");
            this.rbAsCluster.Name = "rbAsCluster";
            this.rbAsCluster.UseVisualStyleBackColor = true;
            //
            // lblInstallPaAs
            //
            resources.ApplyResources(this.lblInstallPaAs, "lblInstallPaAs");
            this.lblInstallPaAs.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblInstallPaAs.Name = "lblInstallPaAs";
            //
            // txtPaName
            //
            resources.ApplyResources(this.txtPaName, "txtPaName");
            this.txtPaName.Name = "txtPaName";
            //
            // lblPaName
            //
            resources.ApplyResources(this.lblPaName, "lblPaName");
            this.lblPaName.Name = "lblPaName";
            //
            // labelTitle
            //
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.labelTitle.Name = "labelTitle";
            //
            // labelSubtitle
            //
            resources.ApplyResources(this.labelSubtitle, "labelSubtitle");
            this.labelSubtitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.labelSubtitle.Name = "labelSubtitle";
            //
            // flowLayoutPanelMain
            //
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Controls.Add(this.lblInstallPaAs);
            this.flowLayoutPanelMain.Controls.Add(this.flowLayoutPanelInstallPaAsRadioButtons);
            this.flowLayoutPanelMain.Controls.Add(this.panelMs);
            this.flowLayoutPanelMain.Controls.Add(this.panelMsWhenClustered);
            this.flowLayoutPanelMain.Controls.Add(this.panelLs);
            this.flowLayoutPanelMain.Controls.Add(this.panelPaName);
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            //
            // flowLayoutPanelInstallPaAsRadioButtons
            //
            this.flowLayoutPanelInstallPaAsRadioButtons.Controls.Add(this.rbAsStandalone);
            this.flowLayoutPanelInstallPaAsRadioButtons.Controls.Add(this.rbAsCluster);
            resources.ApplyResources(this.flowLayoutPanelInstallPaAsRadioButtons, "flowLayoutPanelInstallPaAsRadioButtons");
            this.flowLayoutPanelInstallPaAsRadioButtons.Name = "flowLayoutPanelInstallPaAsRadioButtons";
            //
            // panelMs
            //
            this.panelMs.Controls.Add(this.txtMSport);
            this.panelMs.Controls.Add(this.label1);
            this.panelMs.Controls.Add(this.txtMSip);
            this.panelMs.Controls.Add(this.label2);
            this.panelMs.Controls.Add(this.label6);
            this.panelMs.Controls.Add(this.label7);
            this.panelMs.Controls.Add(this.btnTestAsStandalone);
            resources.ApplyResources(this.panelMs, "panelMs");
            this.panelMs.Name = "panelMs";
            //
            // panelMsWhenClustered
            //
            this.panelMsWhenClustered.Controls.Add(this.btnTestAsCluster);
            this.panelMsWhenClustered.Controls.Add(this.label13);
            this.panelMsWhenClustered.Controls.Add(this.label14);
            this.panelMsWhenClustered.Controls.Add(this.txtClientId);
            this.panelMsWhenClustered.Controls.Add(this.label16);
            this.panelMsWhenClustered.Controls.Add(this.txtClientSecret);
            this.panelMsWhenClustered.Controls.Add(this.txtUserName);
            this.panelMsWhenClustered.Controls.Add(this.label15);
            this.panelMsWhenClustered.Controls.Add(this.txtUserPassword);
            resources.ApplyResources(this.panelMsWhenClustered, "panelMsWhenClustered");
            this.panelMsWhenClustered.Name = "panelMsWhenClustered";
            //
            // btnTestAsCluster
            //
            this.btnTestAsCluster.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnTestAsCluster, "btnTestAsCluster");
            this.btnTestAsCluster.FlatAppearance.BorderSize = 0;
            this.btnTestAsCluster.ForeColor = System.Drawing.Color.White;
            this.btnTestAsCluster.Name = "btnTestAsCluster";
            this.btnTestAsCluster.UseVisualStyleBackColor = false;
            this.btnTestAsCluster.Click += new System.EventHandler(this.BtnTestAsCluster_Click);
            //
            // label13
            //
            resources.ApplyResources(this.label13, "label13");
            this.label13.BackColor = System.Drawing.Color.White;
            this.label13.Name = "label13";
            //
            // label14
            //
            resources.ApplyResources(this.label14, "label14");
            this.label14.BackColor = System.Drawing.Color.White;
            this.label14.Name = "label14";
            //
            // txtClientId
            //
            resources.ApplyResources(this.txtClientId, "txtClientId");
            this.txtClientId.Name = "txtClientId";
            //
            // label16
            //
            resources.ApplyResources(this.label16, "label16");
            this.label16.BackColor = System.Drawing.Color.White;
            this.label16.Name = "label16";
            //
            // txtClientSecret
            //
            resources.ApplyResources(this.txtClientSecret, "txtClientSecret");
            this.txtClientSecret.Name = "txtClientSecret";
            this.txtClientSecret.UseSystemPasswordChar = true;
            //
            // txtUserName
            //
            resources.ApplyResources(this.txtUserName, "txtUserName");
            this.txtUserName.Name = "txtUserName";
            //
            // label15
            //
            resources.ApplyResources(this.label15, "label15");
            this.label15.BackColor = System.Drawing.Color.White;
            this.label15.Name = "label15";
            //
            // txtUserPassword
            //
            resources.ApplyResources(this.txtUserPassword, "txtUserPassword");
            this.txtUserPassword.Name = "txtUserPassword";
            this.txtUserPassword.UseSystemPasswordChar = true;
            //
            // panelLs
            //
            this.panelLs.Controls.Add(this.label4);
            this.panelLs.Controls.Add(this.txtLSip);
            this.panelLs.Controls.Add(this.txtLSport);
            this.panelLs.Controls.Add(this.label3);
            this.panelLs.Controls.Add(this.label9);
            this.panelLs.Controls.Add(this.label8);
            resources.ApplyResources(this.panelLs, "panelLs");
            this.panelLs.Name = "panelLs";
            //
            // panelPaName
            //
            this.panelPaName.Controls.Add(this.lblPaName);
            this.panelPaName.Controls.Add(this.txtPaName);
            resources.ApplyResources(this.panelPaName, "panelPaName");
            this.panelPaName.Name = "panelPaName";
            //
            // ConfigurePABase
            //
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.flowLayoutPanelMain);
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.labelSubtitle);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigurePABase";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.flowLayoutPanelInstallPaAsRadioButtons.ResumeLayout(false);
            this.flowLayoutPanelInstallPaAsRadioButtons.PerformLayout();
            this.panelMs.ResumeLayout(false);
            this.panelMs.PerformLayout();
            this.panelMsWhenClustered.ResumeLayout(false);
            this.panelMsWhenClustered.PerformLayout();
            this.panelLs.ResumeLayout(false);
            this.panelLs.PerformLayout();
            this.panelPaName.ResumeLayout(false);
            this.panelPaName.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
