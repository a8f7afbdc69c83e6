namespace Dratavo.IoT.Installer.Screens;

using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Properties;

partial class ConfigurePAMqttBase
{
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components;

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

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAMqttBase));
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
        this.btnTest = new System.Windows.Forms.Button();
        this.label13 = new System.Windows.Forms.Label();
        this.txtClientId = new System.Windows.Forms.TextBox();
        this.txtClientSecret = new System.Windows.Forms.TextBox();
        this.label14 = new System.Windows.Forms.Label();
        this.txtUserPassword = new System.Windows.Forms.TextBox();
        this.label15 = new System.Windows.Forms.Label();
        this.txtUserName = new System.Windows.Forms.TextBox();
        this.label16 = new System.Windows.Forms.Label();
        this.rbAsStandalone = new System.Windows.Forms.RadioButton();
        this.rbAsCluster = new System.Windows.Forms.RadioButton();
        this.pAsCluster = new System.Windows.Forms.Panel();
        this.btnTestAsCluster = new System.Windows.Forms.Button();
        this.label17 = new System.Windows.Forms.Label();
        this.lblInstallPaAs = new System.Windows.Forms.Label();
        this.txtPaName = new System.Windows.Forms.TextBox();
        this.lblPaName = new System.Windows.Forms.Label();
        this.pAsCluster.SuspendLayout();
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
        // btnTest
        // 
        this.btnTest.BackColor = System.Drawing.Color.LightSeaGreen;
        resources.ApplyResources(this.btnTest, "btnTest");
        this.btnTest.FlatAppearance.BorderSize = 0;
        this.btnTest.ForeColor = System.Drawing.Color.White;
        this.btnTest.Name = "btnTest";
        this.btnTest.UseVisualStyleBackColor = false;
        this.btnTest.Click += new System.EventHandler(this.BtnTest_Click);
        // 
        // label13
        // 
        resources.ApplyResources(this.label13, "label13");
        this.label13.BackColor = System.Drawing.Color.White;
        this.label13.Name = "label13";
        // 
        // txtClientId
        // 
        resources.ApplyResources(this.txtClientId, "txtClientId");
        this.txtClientId.Name = "txtClientId";
        // 
        // txtClientSecret
        // 
        resources.ApplyResources(this.txtClientSecret, "txtClientSecret");
        this.txtClientSecret.Name = "txtClientSecret";
        this.txtClientSecret.UseSystemPasswordChar = true;
        // 
        // label14
        // 
        resources.ApplyResources(this.label14, "label14");
        this.label14.BackColor = System.Drawing.Color.White;
        this.label14.Name = "label14";
        // 
        // txtUserPassword
        // 
        resources.ApplyResources(this.txtUserPassword, "txtUserPassword");
        this.txtUserPassword.Name = "txtUserPassword";
        this.txtUserPassword.UseSystemPasswordChar = true;
        // 
        // label15
        // 
        resources.ApplyResources(this.label15, "label15");
        this.label15.BackColor = System.Drawing.Color.White;
        this.label15.Name = "label15";
        // 
        // txtUserName
        // 
        resources.ApplyResources(this.txtUserName, "txtUserName");
        this.txtUserName.Name = "txtUserName";
        // 
        // label16
        // 
        resources.ApplyResources(this.label16, "label16");
        this.label16.BackColor = System.Drawing.Color.White;
        this.label16.Name = "label16";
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
        // pAsCluster
        // 
        this.pAsCluster.Controls.Add(this.btnTestAsCluster);
        this.pAsCluster.Controls.Add(this.label17);
        this.pAsCluster.Controls.Add(this.label13);
        this.pAsCluster.Controls.Add(this.label14);
        this.pAsCluster.Controls.Add(this.txtClientId);
        this.pAsCluster.Controls.Add(this.label16);
        this.pAsCluster.Controls.Add(this.txtClientSecret);
        this.pAsCluster.Controls.Add(this.txtUserName);
        this.pAsCluster.Controls.Add(this.label15);
        this.pAsCluster.Controls.Add(this.txtUserPassword);
        resources.ApplyResources(this.pAsCluster, "pAsCluster");
        this.pAsCluster.Name = "pAsCluster";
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
        // label17
        // 
        resources.ApplyResources(this.label17, "label17");
        this.label17.BackColor = System.Drawing.SystemColors.ButtonHighlight;
        this.label17.Name = "label17";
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
        // ConfigurePAMqttBase
        // 
        resources.ApplyResources(this, "$this");
        this.AutoScaleMode = AutoScaleMode.Font;
        this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
        this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
        this.Controls.Add(this.txtPaName);
        this.Controls.Add(this.lblPaName);
        this.Controls.Add(this.lblInstallPaAs);
        this.Controls.Add(this.pAsCluster);
        this.Controls.Add(this.rbAsCluster);
        this.Controls.Add(this.rbAsStandalone);
        this.Controls.Add(this.label4);
        this.Controls.Add(this.txtLSip);
        this.Controls.Add(this.txtLSport);
        this.Controls.Add(this.btnTest);
        this.Controls.Add(this.label7);
        this.Controls.Add(this.label3);
        this.Controls.Add(this.label6);
        this.Controls.Add(this.label9);
        this.Controls.Add(this.label2);
        this.Controls.Add(this.txtMSport);
        this.Controls.Add(this.label8);
        this.Controls.Add(this.txtMSip);
        this.Controls.Add(this.label1);
        this.Controls.Add(this.btnViewLog);
        this.Controls.Add(this.btnCancel);
        this.Controls.Add(this.btnBack);
        this.Controls.Add(this.btnNext);
        this.FormBorderStyle = FormBorderStyle.None;
        this.MaximizeBox = false;
        this.Name = "ConfigurePAMqttBase";
        this.MouseDown += new MouseEventHandler(this.OnMouseDown);
        this.MouseMove += new MouseEventHandler(this.OnMouseMove);
        this.MouseUp += new MouseEventHandler(this.OnMouseUp);
        this.pAsCluster.ResumeLayout(false);
        this.pAsCluster.PerformLayout();
        this.ResumeLayout(false);
        this.PerformLayout();

    }

    #region Windows Form Designer generated code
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
    private Label label6;
    private Label label7;
    private Label label8;
    private Label label9;
    private Button btnTest;
    private Label label13;
    private TextBox txtClientId;
    private TextBox txtClientSecret;
    private Label label14;
    private TextBox txtUserPassword;
    private Label label15;
    private TextBox txtUserName;
    private Label label16;
    private RadioButton rbAsStandalone;
    private RadioButton rbAsCluster;
    private Panel pAsCluster;
    private Label label17;
    private Button btnTestAsCluster;
    private Label lblInstallPaAs;
    private TextBox txtPaName;
    private Label lblPaName;
    #endregion
}
