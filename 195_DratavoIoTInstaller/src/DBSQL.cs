using System;
using System.Data.SqlClient;
using System.Windows.Forms;
using System.Drawing;
using Dratavo.IoT.Common;
using Dratavo.IoT.Installer.Common;

namespace Dratavo.IoT.Installer
{
    public class DBSQL : BaseInstallForm
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Installer");

        private static DBSQL instance;
        private readonly int sqlInvalidCredCode = 18456;

        private System.ComponentModel.IContainer components = null;
        private TextBox txtSqlServer;
        private Label lblServer;
        private Label label1;
        private TextBox txtSqlUsername;
        private Label label2;
        private TextBox txtSqlPassword;
        private Button btnTest;
        private Button btnNext;
        private Button btnCancel;
        private Button btnBack;
        private Button btnViewLog;
        private CheckBox cbDeleteSQLData;
        private Label label3;
        private RadioButton rbWindowsAuth;
        private RadioButton rbSQLAuth;
        private Label label5;

        private DBSQL()
        {
            InitializeComponent();

            // Button styles
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            StyleButton(btnTest, ButtonTypeEnum.OTHER);
        }

        internal static DBSQL Instance
        {
            get
            {
                if (instance == null) { instance = new DBSQL(); }

                // if on-premise upgrade, show the 'delete existing SQL data' option
                if (InstallerConfigs.SetupMethod == InstallMode.UPGRADE) { instance.cbDeleteSQLData.Visible = true; } else { instance.cbDeleteSQLData.Visible = false; }

                return instance;
            }
        }

        private void BtnTest_Click(object sender, EventArgs e)
        {
            SqlTestResult result = TestConnection();
            MessageBox.Show(result.Message, result.Success ? "Successfully connected." : "Connection Failed.");
        }

        private SqlTestResult TestConnection()
        {
            bool isIntegratedSecurity = rbWindowsAuth.Checked;
            string server = txtSqlServer.Text;
            string username = txtSqlUsername.Text;
            string password = txtSqlPassword.Text;

            try
            {
                if (string.IsNullOrEmpty(server))
                {
                    return new SqlTestResult(false, "You must enter a server name.");
                }

                // If using SQL Server authentication, the username and password are required.
                if (rbSQLAuth.Checked)
                {
                    if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
                    {
                        return new SqlTestResult(false, "You must enter a username and password.");
                    }
                }

                (string connString, string connStringLog) = SQLHelper.BuildSQLConnectionString(isIntegratedSecurity, server, "master", username, password);
                
                Log.Debug($"testing connection string: {connStringLog}");

                using (SqlConnection conn = new SqlConnection(connString))
                {
                    conn.Open();

                    // Check to see that the SQL Version works with the software. Use ">= 14" because DRATAVO Software needs 2017+ to work and its version is 14.0.1000.169                
                    string sqlServerVersion = conn.ServerVersion;
                    
                    int n1stVersionDot = sqlServerVersion.IndexOf(".");

                    if (n1stVersionDot <= 0) { return new SqlTestResult(false, "SQL Server Version could not be determined. 2017 or higher is needed."); }
                    if (!Int32.TryParse(sqlServerVersion.Substring(0, n1stVersionDot), out int sqlMajorVerion)) { return new SqlTestResult(false, "SQL Server Version could not be determined. 2017 or higher is needed."); }

                    if (sqlMajorVerion < 14) { return new SqlTestResult(false, "SQL Server Version 2017 or higher is needed."); }

                    using (SqlCommand command = new SqlCommand("SELECT @@VERSION", conn))
                    {
                        command.ExecuteScalar();
                        return new SqlTestResult(true, "Successfully connected.") { IsIntegratedSecurity = isIntegratedSecurity, Username = username, Password = password, Server = server };
                    }
                }
            }
            catch (SqlException sqlException)
            {
                if (sqlException.Number == sqlInvalidCredCode)
                {
                    return new SqlTestResult(false, "There was a problem connecting to the SQL database. Please check your username and password.");
                }
                else
                {
                    return new SqlTestResult(false, "SQL Server Exception: " + sqlException.Message);
                }
            }
            catch (Exception ex)
            {
                return new SqlTestResult(false, "Exception: " + ex.Message);
            }
        }

        private void RbWindowsAuth_CheckedChanged(object sender, EventArgs e)
        {
            AuthChanged();
        }

        private void RbSQLAuth_CheckedChanged(object sender, EventArgs e)
        {
            AuthChanged();
        }

        private void AuthChanged()
        {
            txtSqlUsername.Enabled = rbSQLAuth.Checked && cbDeleteSQLData.Checked;
            txtSqlPassword.Enabled = rbSQLAuth.Checked && cbDeleteSQLData.Checked;
        }

        private void CbDeleteSQLData_CheckedChanged(object sender, EventArgs e)
        {
            if(((CheckBox)sender).Checked)
            {
                txtSqlPassword.Enabled = rbSQLAuth.Checked;
                txtSqlServer.Enabled = true;
                txtSqlUsername.Enabled = rbSQLAuth.Checked;
                btnTest.Enabled = true;
            }
            else
            {
                txtSqlPassword.Enabled = false;
                txtSqlServer.Enabled = false;
                txtSqlUsername.Enabled = false;
                btnTest.Enabled = false;
            }
        }

        private bool ValidateAndSaveChoices()
        {
            InstallerConfigs.SQLDeleteOnUninstall = false;

            if (InstallerConfigs.SetupMethod == InstallMode.UPGRADE && cbDeleteSQLData.Checked)
            {
                InstallerConfigs.SQLDeleteOnUninstall = true;
            }

            // Only set the database credentials if this is a fresh installation, or the deleteOnUninstall is selected.
            if (InstallerConfigs.SetupMethod == InstallMode.INSTALL || InstallerConfigs.SetupMethod == InstallMode.REPAIR || InstallerConfigs.SQLDeleteOnUninstall)
            {
                SqlTestResult result = TestConnection();
                if (result.Success)
                {
                    InstallerConfigs.SQLIntegratedSecurity = result.IsIntegratedSecurity;
                    InstallerConfigs.SQLServerHost = result.Server;
                    InstallerConfigs.SQLUsername = result.Username;
                    InstallerConfigs.SQLPasswordSecured = Encryption.Encrypt(result.Password);
                    return true;
                }
                else
                {
                    MessageBox.Show(result.Message);
                    return false;
                }
            }

            return true; // continue
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        private void OnMouseDown(object sender, MouseEventArgs e)
        {
            MouseDownDrag(sender, e);
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            MouseMoveDrag(sender, e);
        }

        private void OnMouseUp(object sender, MouseEventArgs e)
        {
            MouseUpDrag(sender, e);
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBSQL));
            this.txtSqlServer = new TextBox();
            this.lblServer = new Label();
            this.label1 = new Label();
            this.txtSqlUsername = new TextBox();
            this.label2 = new Label();
            this.txtSqlPassword = new TextBox();
            this.btnTest = new Button();
            this.btnNext = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnViewLog = new Button();
            this.cbDeleteSQLData = new CheckBox();
            this.label3 = new Label();
            this.rbWindowsAuth = new RadioButton();
            this.rbSQLAuth = new RadioButton();
            this.label5 = new Label();
            this.SuspendLayout();
            // 
            // txtSqlServer
            // 
            this.txtSqlServer.Font = new Font("Segoe UI", 10F);
            this.txtSqlServer.Location = new Point(310, 164);
            this.txtSqlServer.Margin = new Padding(4);
            this.txtSqlServer.Name = "txtSqlServer";
            this.txtSqlServer.Size = new Size(300, 25);
            this.txtSqlServer.TabIndex = 0;
            this.txtSqlServer.Text = "localhost\\SQLEXPRESS";
            // 
            // lblServer
            // 
            this.lblServer.AutoSize = true;
            this.lblServer.Location = new Point(306, 141);
            this.lblServer.Margin = new Padding(4, 0, 4, 0);
            this.lblServer.Name = "lblServer";
            this.lblServer.Size = new Size(49, 19);
            this.lblServer.TabIndex = 1;
            this.lblServer.Text = "Server";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(306, 314);
            this.label1.Margin = new Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new Size(71, 19);
            this.label1.TabIndex = 3;
            this.label1.Text = "Username";
            // 
            // txtSqlUsername
            // 
            this.txtSqlUsername.Font = new Font("Segoe UI", 10F);
            this.txtSqlUsername.Location = new Point(310, 337);
            this.txtSqlUsername.Margin = new Padding(4);
            this.txtSqlUsername.Name = "txtSqlUsername";
            this.txtSqlUsername.Size = new Size(300, 25);
            this.txtSqlUsername.TabIndex = 2;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(306, 382);
            this.label2.Margin = new Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new Size(68, 19);
            this.label2.TabIndex = 5;
            this.label2.Text = "Password";
            // 
            // txtSqlPassword
            // 
            this.txtSqlPassword.Font = new Font("Segoe UI", 10F);
            this.txtSqlPassword.Location = new Point(310, 405);
            this.txtSqlPassword.Margin = new Padding(4);
            this.txtSqlPassword.Name = "txtSqlPassword";
            this.txtSqlPassword.Size = new Size(300, 25);
            this.txtSqlPassword.TabIndex = 4;
            this.txtSqlPassword.UseSystemPasswordChar = true;
            // 
            // btnTest
            // 
            this.btnTest.BackColor = Color.LightSeaGreen;
            this.btnTest.BackgroundImageLayout = ImageLayout.None;
            this.btnTest.FlatAppearance.BorderSize = 0;
            this.btnTest.FlatStyle = FlatStyle.Flat;
            this.btnTest.Font = new Font("Segoe UI Semibold", 9F, FontStyle.Bold);
            this.btnTest.ForeColor = Color.White;
            this.btnTest.Location = new Point(310, 447);
            this.btnTest.Margin = new Padding(0);
            this.btnTest.Name = "btnTest";
            this.btnTest.Size = new Size(143, 34);
            this.btnTest.TabIndex = 6;
            this.btnTest.Text = "TEST CONNECTION";
            this.btnTest.UseVisualStyleBackColor = false;
            this.btnTest.Click += new EventHandler(this.BtnTest_Click);
            // 
            // btnNext
            // 
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            this.btnNext.FlatStyle = FlatStyle.Flat;
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Location = new Point(823, 649);
            this.btnNext.Margin = new Padding(0);
            this.btnNext.Name = "btnNext";
            this.btnNext.Size = new Size(90, 34);
            this.btnNext.TabIndex = 11;
            this.btnNext.Text = "NEXT";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.FlatAppearance.BorderSize = 0;
            this.btnCancel.FlatStyle = FlatStyle.Flat;
            this.btnCancel.Font = new Font("Segoe UI Semibold", 9.25F, FontStyle.Bold);
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Location = new Point(730, 649);
            this.btnCancel.Margin = new Padding(0);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(90, 34);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "CANCEL";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
            // 
            // btnBack
            // 
            this.btnBack.BackColor = Color.White;
            this.btnBack.FlatAppearance.BorderSize = 0;
            this.btnBack.FlatStyle = FlatStyle.Flat;
            this.btnBack.Font = new Font("Segoe UI Semibold", 9.25F, FontStyle.Bold);
            this.btnBack.ForeColor = SystemColors.ControlDarkDark;
            this.btnBack.Location = new Point(9, 649);
            this.btnBack.Margin = new Padding(0);
            this.btnBack.Name = "btnBack";
            this.btnBack.Size = new Size(90, 34);
            this.btnBack.TabIndex = 13;
            this.btnBack.Text = "BACK";
            this.btnBack.UseVisualStyleBackColor = true;
            this.btnBack.Click += new EventHandler(this.BtnBack_Click);
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.Cursor = Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            this.btnViewLog.FlatStyle = FlatStyle.Flat;
            this.btnViewLog.Font = new Font("Segoe UI Semibold", 9.25F, FontStyle.Bold);
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Location = new Point(94, 449);
            this.btnViewLog.Margin = new Padding(0);
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.Size = new Size(90, 34);
            this.btnViewLog.TabIndex = 13;
            this.btnViewLog.Text = "VIEW LOGS";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            // 
            // cbDeleteSQLData
            // 
            this.cbDeleteSQLData.AutoSize = true;
            this.cbDeleteSQLData.Checked = true;
            this.cbDeleteSQLData.CheckState = CheckState.Checked;
            this.cbDeleteSQLData.Location = new Point(310, 533);
            this.cbDeleteSQLData.Margin = new Padding(4);
            this.cbDeleteSQLData.Name = "cbDeleteSQLData";
            this.cbDeleteSQLData.Size = new Size(297, 23);
            this.cbDeleteSQLData.TabIndex = 18;
            this.cbDeleteSQLData.Text = "Delete DRATAVO Connect data from SQL Server";
            this.cbDeleteSQLData.UseVisualStyleBackColor = true;
            this.cbDeleteSQLData.CheckedChanged += new EventHandler(this.CbDeleteSQLData_CheckedChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new Font("Segoe UI Semibold", 11F, FontStyle.Bold);
            this.label3.Location = new Point(306, 213);
            this.label3.Margin = new Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new Size(106, 20);
            this.label3.TabIndex = 19;
            this.label3.Text = "Connect using";
            // 
            // rbWindowsAuth
            // 
            this.rbWindowsAuth.AutoSize = true;
            this.rbWindowsAuth.Location = new Point(310, 236);
            this.rbWindowsAuth.Margin = new Padding(4);
            this.rbWindowsAuth.Name = "rbWindowsAuth";
            this.rbWindowsAuth.Size = new Size(181, 23);
            this.rbWindowsAuth.TabIndex = 20;
            this.rbWindowsAuth.Text = "Windows authentication";
            this.rbWindowsAuth.UseVisualStyleBackColor = true;
            this.rbWindowsAuth.CheckedChanged += new EventHandler(this.RbWindowsAuth_CheckedChanged);
            // 
            // rbSQLAuth
            // 
            this.rbSQLAuth.AutoSize = true;
            this.rbSQLAuth.Checked = true;
            this.rbSQLAuth.Location = new Point(310, 266);
            this.rbSQLAuth.Margin = new Padding(4);
            this.rbSQLAuth.Name = "rbSQLAuth";
            this.rbSQLAuth.Size = new Size(192, 23);
            this.rbSQLAuth.TabIndex = 21;
            this.rbSQLAuth.TabStop = true;
            this.rbSQLAuth.Text = "SQL Server authentication";
            this.rbSQLAuth.UseVisualStyleBackColor = true;
            this.rbSQLAuth.CheckedChanged += new EventHandler(this.RbSQLAuth_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.BackColor = SystemColors.ButtonHighlight;
            this.label5.Font = new Font("Segoe UI Semibold", 15.75F, FontStyle.Bold);
            this.label5.Location = new Point(305, 88);
            this.label5.Name = "label5";
            this.label5.Size = new Size(184, 30);
            this.label5.TabIndex = 38;
            this.label5.Text = "Set up SQL Server";
            // 
            // DBSQL
            // 
            this.AutoScaleDimensions = new SizeF(8F, 17F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.White;
            this.BackgroundImage = Properties.Resources.installer_background;
            this.ClientSize = new Size(925, 694);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.rbSQLAuth);
            this.Controls.Add(this.rbWindowsAuth);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cbDeleteSQLData);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.btnTest);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtSqlPassword);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtSqlUsername);
            this.Controls.Add(this.lblServer);
            this.Controls.Add(this.txtSqlServer);
            this.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
            this.ForeColor = SystemColors.ControlText;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.Margin = new Padding(4);
            this.MaximizeBox = false;
            this.Name = "DBSQL";
            this.Text = "DRATAVO Connect Setup - SQL Server";
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }

    internal class SqlTestResult
    {
        internal SqlTestResult(bool success, string message)
        {
            Success = success;
            Message = message;
        }
        internal bool Success { get; set; }
        internal string Message { get; set; }
        internal bool IsIntegratedSecurity { get; set; }
        internal string Username { get; set; }
        internal string Password { get; set; }
        internal string Server { get; set; }
    }
}
