namespace Dratavo.IoT.Installer.Screens
{
    partial class CertificatesFsHttp
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CertificatesFsHttp));
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblCertLocation = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.txtRootLocation = new System.Windows.Forms.TextBox();
            this.btnBrowseRootBrowse = new System.Windows.Forms.Button();
            this.txtRootPassword = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.rbLoadCaFromFileAndGenerate = new System.Windows.Forms.RadioButton();
            this.rbLoadCaAndHttpsFromFile = new System.Windows.Forms.RadioButton();
            this.txtCustomRootPassword = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtCustomRootLocation = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtHttpCertPassword = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtHttpCertLocation = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.pGenerateFromRoot = new System.Windows.Forms.Panel();
            this.pCustomCerts = new System.Windows.Forms.Panel();
            this.button2 = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.rbCaFromMs = new System.Windows.Forms.RadioButton();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.pictureBox2 = new System.Windows.Forms.PictureBox();
            this.rbLoadCaAndHttpsFromStore = new System.Windows.Forms.RadioButton();
            this.pLoadFromStore = new System.Windows.Forms.Panel();
            this.label7 = new System.Windows.Forms.Label();
            this.label8 = new System.Windows.Forms.Label();
            this.txtHttpRootCertThumbprint = new System.Windows.Forms.TextBox();
            this.txtHttpCertThumbprint = new System.Windows.Forms.TextBox();
            this.toolTipPrefilledInputs = new System.Windows.Forms.ToolTip(this.components);
            this.pGenerateFromRoot.SuspendLayout();
            this.pCustomCerts.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).BeginInit();
            this.pLoadFromStore.SuspendLayout();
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
            // lblCertLocation
            // 
            resources.ApplyResources(this.lblCertLocation, "lblCertLocation");
            this.lblCertLocation.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.lblCertLocation.Name = "lblCertLocation";
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.BackColor = System.Drawing.SystemColors.HighlightText;
            this.lblInfo.Name = "lblInfo";
            // 
            // txtRootLocation
            // 
            resources.ApplyResources(this.txtRootLocation, "txtRootLocation");
            this.txtRootLocation.Name = "txtRootLocation";
            // 
            // btnBrowseRootBrowse
            // 
            this.btnBrowseRootBrowse.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnBrowseRootBrowse, "btnBrowseRootBrowse");
            this.btnBrowseRootBrowse.FlatAppearance.BorderSize = 0;
            this.btnBrowseRootBrowse.ForeColor = System.Drawing.Color.White;
            this.btnBrowseRootBrowse.Name = "btnBrowseRootBrowse";
            this.btnBrowseRootBrowse.UseVisualStyleBackColor = false;
            this.btnBrowseRootBrowse.Click += new System.EventHandler(this.BtnRootBrowse_Click);
            // 
            // txtRootPassword
            // 
            resources.ApplyResources(this.txtRootPassword, "txtRootPassword");
            this.txtRootPassword.Name = "txtRootPassword";
            this.txtRootPassword.UseSystemPasswordChar = true;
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
            // rbLoadCaFromFileAndGenerate
            // 
            resources.ApplyResources(this.rbLoadCaFromFileAndGenerate, "rbLoadCaFromFileAndGenerate");
            this.rbLoadCaFromFileAndGenerate.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbLoadCaFromFileAndGenerate.Name = "rbLoadCaFromFileAndGenerate";
            this.rbLoadCaFromFileAndGenerate.UseVisualStyleBackColor = false;
            this.rbLoadCaFromFileAndGenerate.CheckedChanged += new System.EventHandler(this.RbCertificateFlowChanged);
            // 
            // rbLoadCaAndHttpsFromFile
            // 
            resources.ApplyResources(this.rbLoadCaAndHttpsFromFile, "rbLoadCaAndHttpsFromFile");
            this.rbLoadCaAndHttpsFromFile.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbLoadCaAndHttpsFromFile.Name = "rbLoadCaAndHttpsFromFile";
            this.rbLoadCaAndHttpsFromFile.UseVisualStyleBackColor = false;
            this.rbLoadCaAndHttpsFromFile.CheckedChanged += new System.EventHandler(this.RbCertificateFlowChanged);
            // 
            // txtCustomRootPassword
            // 
            resources.ApplyResources(this.txtCustomRootPassword, "txtCustomRootPassword");
            this.txtCustomRootPassword.Name = "txtCustomRootPassword";
            this.txtCustomRootPassword.UseSystemPasswordChar = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label2.Name = "label2";
            // 
            // txtCustomRootLocation
            // 
            resources.ApplyResources(this.txtCustomRootLocation, "txtCustomRootLocation");
            this.txtCustomRootLocation.Name = "txtCustomRootLocation";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label3.Name = "label3";
            // 
            // txtHttpCertPassword
            // 
            resources.ApplyResources(this.txtHttpCertPassword, "txtHttpCertPassword");
            this.txtHttpCertPassword.Name = "txtHttpCertPassword";
            this.txtHttpCertPassword.UseSystemPasswordChar = true;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label4.Name = "label4";
            // 
            // txtHttpCertLocation
            // 
            resources.ApplyResources(this.txtHttpCertLocation, "txtHttpCertLocation");
            this.txtHttpCertLocation.Name = "txtHttpCertLocation";
            // 
            // label5
            // 
            resources.ApplyResources(this.label5, "label5");
            this.label5.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.label5.Name = "label5";
            // 
            // pGenerateFromRoot
            // 
            this.pGenerateFromRoot.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pGenerateFromRoot.Controls.Add(this.lblCertLocation);
            this.pGenerateFromRoot.Controls.Add(this.txtRootLocation);
            this.pGenerateFromRoot.Controls.Add(this.btnBrowseRootBrowse);
            this.pGenerateFromRoot.Controls.Add(this.txtRootPassword);
            this.pGenerateFromRoot.Controls.Add(this.label1);
            resources.ApplyResources(this.pGenerateFromRoot, "pGenerateFromRoot");
            this.pGenerateFromRoot.Name = "pGenerateFromRoot";
            // 
            // pCustomCerts
            // 
            this.pCustomCerts.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pCustomCerts.Controls.Add(this.button2);
            this.pCustomCerts.Controls.Add(this.button1);
            this.pCustomCerts.Controls.Add(this.txtHttpCertPassword);
            this.pCustomCerts.Controls.Add(this.label3);
            this.pCustomCerts.Controls.Add(this.label4);
            this.pCustomCerts.Controls.Add(this.txtCustomRootLocation);
            this.pCustomCerts.Controls.Add(this.txtHttpCertLocation);
            this.pCustomCerts.Controls.Add(this.label2);
            this.pCustomCerts.Controls.Add(this.label5);
            this.pCustomCerts.Controls.Add(this.txtCustomRootPassword);
            resources.ApplyResources(this.pCustomCerts, "pCustomCerts");
            this.pCustomCerts.Name = "pCustomCerts";
            // 
            // button2
            // 
            this.button2.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.button2, "button2");
            this.button2.FlatAppearance.BorderSize = 0;
            this.button2.ForeColor = System.Drawing.Color.White;
            this.button2.Name = "button2";
            this.button2.UseVisualStyleBackColor = false;
            this.button2.Click += new System.EventHandler(this.BtnCustomRootBrowse_Click);
            // 
            // button1
            // 
            this.button1.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.button1, "button1");
            this.button1.FlatAppearance.BorderSize = 0;
            this.button1.ForeColor = System.Drawing.Color.White;
            this.button1.Name = "button1";
            this.button1.UseVisualStyleBackColor = false;
            this.button1.Click += new System.EventHandler(this.BtnHttpCertBrowse_Click);
            // 
            // rbCaFromMs
            // 
            this.rbCaFromMs.BackColor = System.Drawing.SystemColors.ControlLightLight;
            resources.ApplyResources(this.rbCaFromMs, "rbCaFromMs");
            this.rbCaFromMs.Checked = true;
            this.rbCaFromMs.Name = "rbCaFromMs";
            this.rbCaFromMs.TabStop = true;
            this.rbCaFromMs.UseVisualStyleBackColor = false;
            this.rbCaFromMs.CheckedChanged += new System.EventHandler(this.RbCertificateFlowChanged);
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox1.Image = global::Dratavo.IoT.Installer.Properties.Resources.help_icon;
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            // 
            // pictureBox2
            // 
            this.pictureBox2.BackColor = System.Drawing.SystemColors.Window;
            this.pictureBox2.Image = global::Dratavo.IoT.Installer.Properties.Resources.help_icon;
            resources.ApplyResources(this.pictureBox2, "pictureBox2");
            this.pictureBox2.Name = "pictureBox2";
            this.pictureBox2.TabStop = false;
            this.toolTip1.SetToolTip(this.pictureBox2, resources.GetString("pictureBox2.ToolTip"));
            // 
            // rbLoadCaAndHttpsFromStore
            // 
            resources.ApplyResources(this.rbLoadCaAndHttpsFromStore, "rbLoadCaAndHttpsFromStore");
            this.rbLoadCaAndHttpsFromStore.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.rbLoadCaAndHttpsFromStore.Name = "rbLoadCaAndHttpsFromStore";
            this.rbLoadCaAndHttpsFromStore.UseVisualStyleBackColor = false;
            this.rbLoadCaAndHttpsFromStore.CheckedChanged += new System.EventHandler(this.RbCertificateFlowChanged);
            // 
            // pLoadFromStore
            // 
            this.pLoadFromStore.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.pLoadFromStore.Controls.Add(this.label7);
            this.pLoadFromStore.Controls.Add(this.label8);
            this.pLoadFromStore.Controls.Add(this.txtHttpRootCertThumbprint);
            this.pLoadFromStore.Controls.Add(this.txtHttpCertThumbprint);
            resources.ApplyResources(this.pLoadFromStore, "pLoadFromStore");
            this.pLoadFromStore.Name = "pLoadFromStore";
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
            // txtHttpRootCertThumbprint
            // 
            resources.ApplyResources(this.txtHttpRootCertThumbprint, "txtHttpRootCertThumbprint");
            this.txtHttpRootCertThumbprint.Name = "txtHttpRootCertThumbprint";
            // 
            // txtHttpCertThumbprint
            // 
            resources.ApplyResources(this.txtHttpCertThumbprint, "txtHttpCertThumbprint");
            this.txtHttpCertThumbprint.Name = "txtHttpCertThumbprint";
            // 
            // CertificatesFsHttp
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            this.Controls.Add(this.pLoadFromStore);
            this.Controls.Add(this.rbLoadCaAndHttpsFromStore);
            this.Controls.Add(this.pGenerateFromRoot);
            this.Controls.Add(this.pictureBox2);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.rbCaFromMs);
            this.Controls.Add(this.rbLoadCaAndHttpsFromFile);
            this.Controls.Add(this.rbLoadCaFromFileAndGenerate);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.pCustomCerts);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "CertificatesFsHttp";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.pGenerateFromRoot.ResumeLayout(false);
            this.pGenerateFromRoot.PerformLayout();
            this.pCustomCerts.ResumeLayout(false);
            this.pCustomCerts.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox2)).EndInit();
            this.pLoadFromStore.ResumeLayout(false);
            this.pLoadFromStore.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.Label lblCertLocation;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.TextBox txtRootLocation;
        private System.Windows.Forms.Button btnBrowseRootBrowse;
        private System.Windows.Forms.TextBox txtRootPassword;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.RadioButton rbLoadCaFromFileAndGenerate;
        private System.Windows.Forms.RadioButton rbLoadCaAndHttpsFromFile;
        private System.Windows.Forms.TextBox txtCustomRootPassword;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtCustomRootLocation;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtHttpCertPassword;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtHttpCertLocation;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Panel pGenerateFromRoot;
        private System.Windows.Forms.Panel pCustomCerts;
        private System.Windows.Forms.RadioButton rbCaFromMs;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ToolTip toolTip1;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.PictureBox pictureBox2;
        private System.Windows.Forms.RadioButton rbLoadCaAndHttpsFromStore;
        private System.Windows.Forms.Panel pLoadFromStore;
        private System.Windows.Forms.TextBox txtHttpRootCertThumbprint;
        private System.Windows.Forms.TextBox txtHttpCertThumbprint;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ToolTip toolTipPrefilledInputs;
    }
}
