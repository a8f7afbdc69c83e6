using System.Drawing;
using System.Windows.Forms;
namespace Dratavo.Connect.Installer.Screens
{
    partial class FileStoreServiceConfig
    {
        private System.ComponentModel.IContainer? components = null;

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
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FileStoreServiceConfig));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            label5 = new Label();
            label1 = new Label();
            lblWarning = new Label();
            label7 = new Label();
            label11 = new Label();
            label2 = new Label();
            label12 = new Label();
            label13 = new Label();
            txtFSport = new TextBox();
            txtFSip = new TextBox();
            lblConfigure = new Label();
            btnBrowse = new Button();
            txtContentPath = new TextBox();
            cbOverrideHostAndPort = new CheckBox();
            label4 = new Label();
            txtFSportNotSecured = new TextBox();
            txtFSipUnsecured = new TextBox();
            label6 = new Label();
            label14 = new Label();
            pHostnames = new Panel();
            label3 = new Label();
            txtFsInstanceFqdn = new TextBox();
            label8 = new Label();
            label9 = new Label();
            label10 = new Label();
            txtLSport = new TextBox();
            txtLSip = new TextBox();
            toolTip1 = new ToolTip(components);
            pictureBox1 = new PictureBox();
            pHostnames.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
            SuspendLayout();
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
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.BackColor = SystemColors.ButtonHighlight;
            label5.Name = "label5";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
            // 
            // lblWarning
            // 
            lblWarning.ForeColor = Color.FromArgb(253, 122, 0);
            resources.ApplyResources(lblWarning, "lblWarning");
            lblWarning.Name = "lblWarning";
            // 
            // label7
            // 
            resources.ApplyResources(label7, "label7");
            label7.Name = "label7";
            // 
            // label11
            // 
            resources.ApplyResources(label11, "label11");
            label11.Name = "label11";
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.BackColor = SystemColors.ButtonHighlight;
            label2.Name = "label2";
            // 
            // label12
            // 
            resources.ApplyResources(label12, "label12");
            label12.BackColor = SystemColors.ButtonHighlight;
            label12.Name = "label12";
            // 
            // label13
            // 
            resources.ApplyResources(label13, "label13");
            label13.BackColor = SystemColors.ButtonHighlight;
            label13.Name = "label13";
            // 
            // txtFSport
            // 
            resources.ApplyResources(txtFSport, "txtFSport");
            txtFSport.Name = "txtFSport";
            txtFSport.TextChanged += PortTextChanged;
            // 
            // txtFSip
            // 
            resources.ApplyResources(txtFSip, "txtFSip");
            txtFSip.Name = "txtFSip";
            txtFSip.TextChanged += NetworkAddressTextChanged;
            // 
            // lblConfigure
            // 
            resources.ApplyResources(lblConfigure, "lblConfigure");
            lblConfigure.Name = "lblConfigure";
            // 
            // btnBrowse
            // 
            btnBrowse.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnBrowse, "btnBrowse");
            btnBrowse.FlatAppearance.BorderSize = 0;
            btnBrowse.ForeColor = Color.White;
            btnBrowse.Name = "btnBrowse";
            btnBrowse.UseVisualStyleBackColor = false;
            btnBrowse.Click += BtnBrowse_Click;
            // 
            // txtContentPath
            // 
            resources.ApplyResources(txtContentPath, "txtContentPath");
            txtContentPath.Name = "txtContentPath";
            // 
            // cbOverrideHostAndPort
            // 
            resources.ApplyResources(cbOverrideHostAndPort, "cbOverrideHostAndPort");
            cbOverrideHostAndPort.Name = "cbOverrideHostAndPort";
            cbOverrideHostAndPort.UseVisualStyleBackColor = true;
            cbOverrideHostAndPort.CheckedChanged += OverrideHostAndPortCheckedChanged;
            // 
            // label4
            // 
            resources.ApplyResources(label4, "label4");
            label4.BackColor = SystemColors.ButtonHighlight;
            label4.Name = "label4";
            // 
            // txtFSportNotSecured
            // 
            resources.ApplyResources(txtFSportNotSecured, "txtFSportNotSecured");
            txtFSportNotSecured.Name = "txtFSportNotSecured";
            txtFSportNotSecured.TextChanged += PortTextChanged;
            // 
            // txtFSipUnsecured
            // 
            resources.ApplyResources(txtFSipUnsecured, "txtFSipUnsecured");
            txtFSipUnsecured.Name = "txtFSipUnsecured";
            // 
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.BackColor = SystemColors.ButtonHighlight;
            label6.Name = "label6";
            // 
            // label14
            // 
            resources.ApplyResources(label14, "label14");
            label14.BackColor = SystemColors.ButtonHighlight;
            label14.Name = "label14";
            // 
            // pHostnames
            // 
            pHostnames.Controls.Add(label12);
            pHostnames.Controls.Add(label14);
            pHostnames.Controls.Add(label1);
            pHostnames.Controls.Add(label6);
            pHostnames.Controls.Add(txtFSip);
            pHostnames.Controls.Add(txtFSipUnsecured);
            pHostnames.Controls.Add(txtFSport);
            pHostnames.Controls.Add(label4);
            pHostnames.Controls.Add(label13);
            pHostnames.Controls.Add(txtFSportNotSecured);
            pHostnames.Controls.Add(label2);
            resources.ApplyResources(pHostnames, "pHostnames");
            pHostnames.Name = "pHostnames";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // txtFsInstanceFqdn
            // 
            resources.ApplyResources(txtFsInstanceFqdn, "txtFsInstanceFqdn");
            txtFsInstanceFqdn.Name = "txtFsInstanceFqdn";
            // 
            // label8
            // 
            resources.ApplyResources(label8, "label8");
            label8.BackColor = SystemColors.ButtonHighlight;
            label8.Name = "label8";
            // 
            // label9
            // 
            resources.ApplyResources(label9, "label9");
            label9.BackColor = SystemColors.ButtonHighlight;
            label9.Name = "label9";
            // 
            // label10
            // 
            resources.ApplyResources(label10, "label10");
            label10.BackColor = SystemColors.ButtonHighlight;
            label10.Name = "label10";
            // 
            // txtLSport
            // 
            resources.ApplyResources(txtLSport, "txtLSport");
            txtLSport.Name = "txtLSport";
            txtLSport.TextChanged += PortTextChanged;
            // 
            // txtLSip
            // 
            resources.ApplyResources(txtLSip, "txtLSip");
            txtLSip.Name = "txtLSip";
            txtLSip.TextChanged += NetworkAddressTextChanged;
            // 
            // toolTip1
            // 
            toolTip1.AutoPopDelay = 32000;
            toolTip1.InitialDelay = 500;
            toolTip1.ReshowDelay = 100;
            // 
            // pictureBox1
            // 
            pictureBox1.BackColor = SystemColors.Window;
            pictureBox1.Image = Properties.Resources.help_icon;
            resources.ApplyResources(pictureBox1, "pictureBox1");
            pictureBox1.Name = "pictureBox1";
            pictureBox1.TabStop = false;
            toolTip1.SetToolTip(pictureBox1, resources.GetString("pictureBox1.ToolTip"));
            // 
            // FileStoreServiceConfig
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = Properties.Resources.installer_background;
            Controls.Add(label3);
            Controls.Add(txtFsInstanceFqdn);
            Controls.Add(pictureBox1);
            Controls.Add(txtLSip);
            Controls.Add(txtLSport);
            Controls.Add(label10);
            Controls.Add(label9);
            Controls.Add(pHostnames);
            Controls.Add(label8);
            Controls.Add(cbOverrideHostAndPort);
            Controls.Add(btnBrowse);
            Controls.Add(txtContentPath);
            Controls.Add(lblConfigure);
            Controls.Add(label11);
            Controls.Add(label7);
            Controls.Add(lblWarning);
            Controls.Add(label5);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "FileStoreServiceConfig";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            pHostnames.ResumeLayout(false);
            pHostnames.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private Label label5;
        private Label label1;
        private Label lblWarning;
        private Label label7;
        private Label label11;
        private Label label2;
        private Label label12;
        private Label label13;
        private TextBox txtFSport;
        private TextBox txtFSip;
        private Label lblConfigure;
        private Button btnBrowse;
        private TextBox txtContentPath;
        private CheckBox cbOverrideHostAndPort;
        private Label label4;
        private TextBox txtFSportNotSecured;
        private TextBox txtFSipUnsecured;
        private Label label6;
        private Label label14;
        private Panel pHostnames;
        private Label label8;
        private Label label9;
        private Label label10;
        private TextBox txtLSport;
        private TextBox txtLSip;
        private ToolTip toolTip1;
        private PictureBox pictureBox1;
        private TextBox txtFsInstanceFqdn;
        private Label label3;
    }
}
