namespace Dratavo.Connect.Installer.Screens
{
    partial class ConfigureMqttSim
    {
        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Button btnNext;

        private System.Windows.Forms.Button btnBack;

        private System.Windows.Forms.Button btnCancel;

        private System.Windows.Forms.Button btnViewLog;

        private System.Windows.Forms.Label label7;

        private System.Windows.Forms.Label label3;

        private System.Windows.Forms.Label lblTenantId;

        private System.Windows.Forms.TextBox txtInstanceId;

        private System.Windows.Forms.Label label5;

        private System.Windows.Forms.Label label6;

        private System.Windows.Forms.TextBox txtServer;

        private System.Windows.Forms.TextBox txtPort;

        private System.Windows.Forms.Label lblPort;

        private System.Windows.Forms.Label lblAddress;

        private System.Windows.Forms.GroupBox groupBox1;

        private System.Windows.Forms.Button btnBrowseClient;

        private System.Windows.Forms.TextBox txtMqttClientPass;

        private System.Windows.Forms.Label lblMqttClientPass;

        private System.Windows.Forms.TextBox txtMqttClient;

        private System.Windows.Forms.Label lblMqttClientPath;

        private System.Windows.Forms.Button btnBrowseRoot;

        private System.Windows.Forms.TextBox txtMqttRootPass;

        private System.Windows.Forms.Label lblMqttRootPass;

        private System.Windows.Forms.TextBox txtMqttRoot;

        private System.Windows.Forms.Label lblMqttRootPath;

        private System.Windows.Forms.TextBox txtMqttPassword;

        private System.Windows.Forms.Label lblMqttPassword;

        private System.Windows.Forms.TextBox txtMqttUsername;

        private System.Windows.Forms.Label lblMqttUsername;

        private System.Windows.Forms.Label lblMqttPort;

        private System.Windows.Forms.Label label8;

        private System.Windows.Forms.TextBox txtConnectServer;

        private System.Windows.Forms.TextBox txtConnectPort;

        private System.Windows.Forms.Label lblMqttAddress;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigureMqttSim));
            btnViewLog = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            btnBack = new System.Windows.Forms.Button();
            btnNext = new System.Windows.Forms.Button();
            label7 = new System.Windows.Forms.Label();
            label3 = new System.Windows.Forms.Label();
            lblTenantId = new System.Windows.Forms.Label();
            txtInstanceId = new System.Windows.Forms.TextBox();
            label5 = new System.Windows.Forms.Label();
            label6 = new System.Windows.Forms.Label();
            txtServer = new System.Windows.Forms.TextBox();
            txtPort = new System.Windows.Forms.TextBox();
            lblPort = new System.Windows.Forms.Label();
            lblAddress = new System.Windows.Forms.Label();
            groupBox1 = new System.Windows.Forms.GroupBox();
            btnBrowseClient = new System.Windows.Forms.Button();
            txtMqttClientPass = new System.Windows.Forms.TextBox();
            lblMqttClientPass = new System.Windows.Forms.Label();
            txtMqttClient = new System.Windows.Forms.TextBox();
            lblMqttClientPath = new System.Windows.Forms.Label();
            btnBrowseRoot = new System.Windows.Forms.Button();
            txtMqttRootPass = new System.Windows.Forms.TextBox();
            lblMqttRootPass = new System.Windows.Forms.Label();
            txtMqttRoot = new System.Windows.Forms.TextBox();
            lblMqttRootPath = new System.Windows.Forms.Label();
            txtMqttPassword = new System.Windows.Forms.TextBox();
            lblMqttPassword = new System.Windows.Forms.Label();
            txtMqttUsername = new System.Windows.Forms.TextBox();
            lblMqttUsername = new System.Windows.Forms.Label();
            lblMqttPort = new System.Windows.Forms.Label();
            label8 = new System.Windows.Forms.Label();
            txtConnectServer = new System.Windows.Forms.TextBox();
            txtConnectPort = new System.Windows.Forms.TextBox();
            lblMqttAddress = new System.Windows.Forms.Label();
            groupBox1.SuspendLayout();
            SuspendLayout();
            btnViewLog.BackColor = System.Drawing.Color.White;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += new System.EventHandler(BtnViewLog_Click);
            btnCancel.BackColor = System.Drawing.Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new System.EventHandler(BtnCancel_Click);
            btnBack.BackColor = System.Drawing.Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += new System.EventHandler(BtnBack_Click);
            btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = System.Drawing.Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += new System.EventHandler(BtnNext_Click);
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            resources.ApplyResources(lblTenantId, "lblTenantId");
            lblTenantId.Name = "lblTenantId";
            resources.ApplyResources(txtInstanceId, "txtInstanceId");
            txtInstanceId.Name = "txtInstanceId";
            resources.ApplyResources(label5, "label5");
            label5.Name = "label5";
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            resources.ApplyResources(txtServer, "txtServer");
            txtServer.Name = "txtServer";
            resources.ApplyResources(txtPort, "txtPort");
            txtPort.Name = "txtPort";
            resources.ApplyResources(lblPort, "lblPort");
            lblPort.Name = "lblPort";
            resources.ApplyResources(lblAddress, "lblAddress");
            lblAddress.Name = "lblAddress";
            groupBox1.Controls.Add(btnBrowseClient);
            groupBox1.Controls.Add(txtMqttClientPass);
            groupBox1.Controls.Add(lblMqttClientPass);
            groupBox1.Controls.Add(txtMqttClient);
            groupBox1.Controls.Add(lblMqttClientPath);
            groupBox1.Controls.Add(btnBrowseRoot);
            groupBox1.Controls.Add(txtMqttRootPass);
            groupBox1.Controls.Add(lblMqttRootPass);
            groupBox1.Controls.Add(txtMqttRoot);
            groupBox1.Controls.Add(lblMqttRootPath);
            groupBox1.Controls.Add(txtMqttPassword);
            groupBox1.Controls.Add(lblMqttPassword);
            groupBox1.Controls.Add(txtMqttUsername);
            groupBox1.Controls.Add(lblMqttUsername);
            groupBox1.Controls.Add(lblMqttPort);
            groupBox1.Controls.Add(label8);
            groupBox1.Controls.Add(txtConnectServer);
            groupBox1.Controls.Add(txtConnectPort);
            groupBox1.Controls.Add(lblMqttAddress);
            resources.ApplyResources(groupBox1, "groupBox1");
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            btnBrowseClient.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(btnBrowseClient, "btnBrowseClient");
            btnBrowseClient.FlatAppearance.BorderSize = 0;
            btnBrowseClient.ForeColor = System.Drawing.Color.White;
            btnBrowseClient.Name = "btnBrowseClient";
            btnBrowseClient.UseVisualStyleBackColor = false;
            btnBrowseClient.Click += new System.EventHandler(btnBrowseClient_Click);
            resources.ApplyResources(txtMqttClientPass, "txtMqttClientPass");
            txtMqttClientPass.Name = "txtMqttClientPass";
            txtMqttClientPass.UseSystemPasswordChar = true;
            resources.ApplyResources(lblMqttClientPass, "lblMqttClientPass");
            lblMqttClientPass.Name = "lblMqttClientPass";
            resources.ApplyResources(txtMqttClient, "txtMqttClient");
            txtMqttClient.Name = "txtMqttClient";
            resources.ApplyResources(lblMqttClientPath, "lblMqttClientPath");
            lblMqttClientPath.Name = "lblMqttClientPath";
            btnBrowseRoot.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(btnBrowseRoot, "btnBrowseRoot");
            btnBrowseRoot.FlatAppearance.BorderSize = 0;
            btnBrowseRoot.ForeColor = System.Drawing.Color.White;
            btnBrowseRoot.Name = "btnBrowseRoot";
            btnBrowseRoot.UseVisualStyleBackColor = false;
            btnBrowseRoot.Click += new System.EventHandler(btnBrowseRoot_Click);
            resources.ApplyResources(txtMqttRootPass, "txtMqttRootPass");
            txtMqttRootPass.Name = "txtMqttRootPass";
            txtMqttRootPass.UseSystemPasswordChar = true;
            resources.ApplyResources(lblMqttRootPass, "lblMqttRootPass");
            lblMqttRootPass.Name = "lblMqttRootPass";
            resources.ApplyResources(txtMqttRoot, "txtMqttRoot");
            txtMqttRoot.Name = "txtMqttRoot";
            resources.ApplyResources(lblMqttRootPath, "lblMqttRootPath");
            lblMqttRootPath.Name = "lblMqttRootPath";
            resources.ApplyResources(txtMqttPassword, "txtMqttPassword");
            txtMqttPassword.Name = "txtMqttPassword";
            txtMqttPassword.UseSystemPasswordChar = true;
            resources.ApplyResources(lblMqttPassword, "lblMqttPassword");
            lblMqttPassword.Name = "lblMqttPassword";
            resources.ApplyResources(txtMqttUsername, "txtMqttUsername");
            txtMqttUsername.Name = "txtMqttUsername";
            resources.ApplyResources(lblMqttUsername, "lblMqttUsername");
            lblMqttUsername.Name = "lblMqttUsername";
            resources.ApplyResources(lblMqttPort, "lblMqttPort");
            lblMqttPort.Name = "lblMqttPort";
            resources.ApplyResources(label8, "label8");
            label8.Name = "label8";
            resources.ApplyResources(txtConnectServer, "txtConnectServer");
            txtConnectServer.Name = "txtConnectServer";
            resources.ApplyResources(txtConnectPort, "txtConnectPort");
            txtConnectPort.Name = "txtConnectPort";
            resources.ApplyResources(lblMqttAddress, "lblMqttAddress");
            lblMqttAddress.Name = "lblMqttAddress";
            resources.ApplyResources(this, "$this");
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.installer_background;
            Controls.Add(groupBox1);
            Controls.Add(label5);
            Controls.Add(label6);
            Controls.Add(txtServer);
            Controls.Add(txtPort);
            Controls.Add(lblPort);
            Controls.Add(lblAddress);
            Controls.Add(label3);
            Controls.Add(lblTenantId);
            Controls.Add(txtInstanceId);
            Controls.Add(label7);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureMqttSim";
            MouseDown += new System.Windows.Forms.MouseEventHandler(OnMouseDown);
            MouseMove += new System.Windows.Forms.MouseEventHandler(OnMouseMove);
            MouseUp += new System.Windows.Forms.MouseEventHandler(OnMouseUp);
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
