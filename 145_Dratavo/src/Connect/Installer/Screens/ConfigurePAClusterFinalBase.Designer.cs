namespace Dratavo.Connect.Installer.Screens
{
    partial class ConfigurePAClusterFinalBase
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Label lblConfigure;
        private System.Windows.Forms.Label lblTitle;

        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnNext;

        private System.Windows.Forms.Label labelMs;
        private System.Windows.Forms.Label labelMsAddress;
        private System.Windows.Forms.Label labelMsPort;
        private System.Windows.Forms.Label labelLs;
        private System.Windows.Forms.Label labelLsAddress;
        private System.Windows.Forms.Label labelLsPort;
        private System.Windows.Forms.Label labelClusteringTarget;
        private System.Windows.Forms.Label labelClusterTargetPaName;
        private System.Windows.Forms.Label labelClusterTargetPaType;
        private System.Windows.Forms.Label labelPaName;
        private System.Windows.Forms.Label labelPaNameActual;

        protected System.Windows.Forms.FlowLayoutPanel flowLayoutPanelMain;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Only the managed container is released here; the base call still runs on every path.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dratavo.Connect.Installer.Screens.ConfigurePAClusterFinalBase));
            this.lblConfigure = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.flowLayoutPanelMain = new System.Windows.Forms.FlowLayoutPanel();
            this.labelMs = new System.Windows.Forms.Label();
            this.labelMsAddress = new System.Windows.Forms.Label();
            this.labelMsPort = new System.Windows.Forms.Label();
            this.labelLs = new System.Windows.Forms.Label();
            this.labelLsAddress = new System.Windows.Forms.Label();
            this.labelLsPort = new System.Windows.Forms.Label();
            this.labelPaName = new System.Windows.Forms.Label();
            this.labelPaNameActual = new System.Windows.Forms.Label();
            this.labelClusteringTarget = new System.Windows.Forms.Label();
            this.labelClusterTargetPaName = new System.Windows.Forms.Label();
            this.labelClusterTargetPaType = new System.Windows.Forms.Label();
            this.flowLayoutPanelMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // lblConfigure
            // 
            resources.ApplyResources(this.lblConfigure, "lblConfigure");
            this.lblConfigure.Name = "lblConfigure";
            // 
            // lblTitle
            // 
            resources.ApplyResources(this.lblTitle, "lblTitle");
            this.lblTitle.Name = "lblTitle";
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
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = System.Drawing.Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnBack, "btnBack");
            this.btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnBack.Name = "btnBack";
            this.btnBack.UseVisualStyleBackColor = false;
            this.btnBack.Click += new System.EventHandler(this.BtnBack_Click);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // flowLayoutPanelMain
            // 
            this.flowLayoutPanelMain.Controls.Add(this.labelMs);
            this.flowLayoutPanelMain.Controls.Add(this.labelMsAddress);
            this.flowLayoutPanelMain.Controls.Add(this.labelMsPort);
            this.flowLayoutPanelMain.Controls.Add(this.labelLs);
            this.flowLayoutPanelMain.Controls.Add(this.labelLsAddress);
            this.flowLayoutPanelMain.Controls.Add(this.labelLsPort);
            this.flowLayoutPanelMain.Controls.Add(this.labelPaName);
            this.flowLayoutPanelMain.Controls.Add(this.labelPaNameActual);
            this.flowLayoutPanelMain.Controls.Add(this.labelClusteringTarget);
            this.flowLayoutPanelMain.Controls.Add(this.labelClusterTargetPaName);
            this.flowLayoutPanelMain.Controls.Add(this.labelClusterTargetPaType);
            resources.ApplyResources(this.flowLayoutPanelMain, "flowLayoutPanelMain");
            this.flowLayoutPanelMain.Name = "flowLayoutPanelMain";
            // 
            // labelMs
            // 
            resources.ApplyResources(this.labelMs, "labelMs");
            this.labelMs.Name = "labelMs";
            // 
            // labelMsAddress
            // 
            resources.ApplyResources(this.labelMsAddress, "labelMsAddress");
            this.labelMsAddress.Name = "labelMsAddress";
            // 
            // labelMsPort
            // 
            resources.ApplyResources(this.labelMsPort, "labelMsPort");
            this.labelMsPort.Name = "labelMsPort";
            // 
            // labelLs
            // 
            resources.ApplyResources(this.labelLs, "labelLs");
            this.labelLs.Name = "labelLs";
            // 
            // labelLsAddress
            // 
            resources.ApplyResources(this.labelLsAddress, "labelLsAddress");
            this.labelLsAddress.Name = "labelLsAddress";
            // 
            // labelLsPort
            // 
            resources.ApplyResources(this.labelLsPort, "labelLsPort");
            this.labelLsPort.Name = "labelLsPort";
            // 
            // labelPaName
            // 
            resources.ApplyResources(this.labelPaName, "labelPaName");
            this.labelPaName.Name = "labelPaName";
            // 
            // labelPaNameActual
            // 
            resources.ApplyResources(this.labelPaNameActual, "labelPaNameActual");
            this.labelPaNameActual.Name = "labelPaNameActual";
            // 
            // labelClusteringTarget
            // 
            resources.ApplyResources(this.labelClusteringTarget, "labelClusteringTarget");
            this.labelClusteringTarget.Name = "labelClusteringTarget";
            // 
            // labelClusterTargetPaName
            // 
            resources.ApplyResources(this.labelClusterTargetPaName, "labelClusterTargetPaName");
            this.labelClusterTargetPaName.Name = "labelClusterTargetPaName";
            // 
            // labelClusterTargetPaType
            // 
            resources.ApplyResources(this.labelClusterTargetPaType, "labelClusterTargetPaType");
            this.labelClusterTargetPaType.Name = "labelClusterTargetPaType";
            // 
            // ConfigurePAClusterFinalBase
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.flowLayoutPanelMain);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.lblConfigure);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigurePAClusterFinalBase";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.flowLayoutPanelMain.ResumeLayout(false);
            this.flowLayoutPanelMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
