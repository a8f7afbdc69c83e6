namespace Dratavo.IoT.Installer.Screens
{
    partial class Welcome
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Welcome));
            this.btnNext = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.btnViewLog = new System.Windows.Forms.Button();
            this.rbInstall = new System.Windows.Forms.RadioButton();
            this.rbUpdate = new System.Windows.Forms.RadioButton();
            this.rbUninstall = new System.Windows.Forms.RadioButton();
            this.lblStatusDetail = new System.Windows.Forms.Label();
            this.lblVer = new System.Windows.Forms.Label();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();
            // 
            // btnNext
            // 
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            this.btnNext.ForeColor = System.Drawing.Color.White;
            this.btnNext.Name = "btnNext";
            this.toolTip1.SetToolTip(this.btnNext, resources.GetString("btnNext.ToolTip"));
            this.btnNext.UseVisualStyleBackColor = false;
            this.btnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.toolTip1.SetToolTip(this.btnCancel, resources.GetString("btnCancel.ToolTip"));
            this.btnCancel.UseVisualStyleBackColor = false;
            this.btnCancel.Click += new System.EventHandler(this.BtnCancel_Click);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            this.toolTip1.SetToolTip(this.label1, resources.GetString("label1.ToolTip"));
            // 
            // lblStatus
            // 
            resources.ApplyResources(this.lblStatus, "lblStatus");
            this.lblStatus.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            this.lblStatus.Name = "lblStatus";
            this.toolTip1.SetToolTip(this.lblStatus, resources.GetString("lblStatus.ToolTip"));
            // 
            // btnViewLog
            // 
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.BackColor = System.Drawing.Color.White;
            this.btnViewLog.Cursor = System.Windows.Forms.Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            this.btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.toolTip1.SetToolTip(this.btnViewLog, resources.GetString("btnViewLog.ToolTip"));
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new System.EventHandler(this.BtnViewLog_Click);
            // 
            // rbInstall
            // 
            resources.ApplyResources(this.rbInstall, "rbInstall");
            this.rbInstall.Name = "rbInstall";
            this.rbInstall.TabStop = true;
            this.toolTip1.SetToolTip(this.rbInstall, resources.GetString("rbInstall.ToolTip"));
            this.rbInstall.UseVisualStyleBackColor = true;
            // 
            // rbUpdate
            // 
            resources.ApplyResources(this.rbUpdate, "rbUpdate");
            this.rbUpdate.Name = "rbUpdate";
            this.rbUpdate.TabStop = true;
            this.toolTip1.SetToolTip(this.rbUpdate, resources.GetString("rbUpdate.ToolTip"));
            this.rbUpdate.UseVisualStyleBackColor = true;
            // 
            // rbUninstall
            // 
            resources.ApplyResources(this.rbUninstall, "rbUninstall");
            this.rbUninstall.Name = "rbUninstall";
            this.rbUninstall.TabStop = true;
            this.toolTip1.SetToolTip(this.rbUninstall, resources.GetString("rbUninstall.ToolTip"));
            this.rbUninstall.UseVisualStyleBackColor = true;
            // 
            // lblStatusDetail
            // 
            resources.ApplyResources(this.lblStatusDetail, "lblStatusDetail");
            this.lblStatusDetail.Name = "lblStatusDetail";
            this.toolTip1.SetToolTip(this.lblStatusDetail, resources.GetString("lblStatusDetail.ToolTip"));
            // 
            // lblVer
            // 
            resources.ApplyResources(this.lblVer, "lblVer");
            this.lblVer.ForeColor = System.Drawing.SystemColors.ControlDark;
            this.lblVer.Image = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            this.lblVer.Name = "lblVer";
            this.toolTip1.SetToolTip(this.lblVer, resources.GetString("lblVer.ToolTip"));
            // 
            // toolTip1
            // 
            this.toolTip1.AutoPopDelay = 60000;
            this.toolTip1.InitialDelay = 500;
            this.toolTip1.ReshowDelay = 100;
            // 
            // Welcome
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            this.Controls.Add(this.lblVer);
            this.Controls.Add(this.lblStatusDetail);
            this.Controls.Add(this.rbUninstall);
            this.Controls.Add(this.rbUpdate);
            this.Controls.Add(this.rbInstall);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "Welcome";
            this.toolTip1.SetToolTip(this, resources.GetString("$this.ToolTip"));
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.RadioButton rbInstall;
        private System.Windows.Forms.RadioButton rbUpdate;
        private System.Windows.Forms.RadioButton rbUninstall;
        private System.Windows.Forms.Label lblStatusDetail;
        private System.Windows.Forms.Label lblVer;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
