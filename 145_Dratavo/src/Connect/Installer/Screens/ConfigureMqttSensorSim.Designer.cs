namespace Dratavo.Connect.Installer.Screens
{
    partial class ConfigureMqttSensorSim
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtInstanceId;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtConnectPort;
        private System.Windows.Forms.TextBox txtConnectServer;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Dratavo.Connect.Installer.Screens.ConfigureMqttSensorSim));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            label7 = new Label();
            label3 = new Label();
            label1 = new Label();
            txtInstanceId = new TextBox();
            label2 = new Label();
            label4 = new Label();
            txtConnectPort = new TextBox();
            txtConnectServer = new TextBox();
            SuspendLayout();
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = Color.White;
            btnViewLog.Cursor = Cursors.Default;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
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
            // btnBack
            // 
            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += BtnNext_Click;
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // txtInstanceId
            // 
            resources.ApplyResources(txtInstanceId, "txtInstanceId");
            txtInstanceId.Name = "txtInstanceId";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.Name = "label2";
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.Name = "label4";
            // 
            // txtConnectPort
            // 
            resources.ApplyResources(txtConnectPort, "txtConnectPort");
            txtConnectPort.Name = "txtConnectPort";
            // 
            // txtConnectServer
            // 
            resources.ApplyResources(txtConnectServer, "txtConnectServer");
            txtConnectServer.Name = "txtConnectServer";
            // 
            // ConfigureMqttSensorSim
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.installer_background;
            Controls.Add(txtConnectServer);
            Controls.Add(txtConnectPort);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(label3);
            Controls.Add(label1);
            Controls.Add(txtInstanceId);
            Controls.Add(label7);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigureMqttSensorSim";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

    }
}
