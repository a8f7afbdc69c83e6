/*
 * A borderless installer screen that checks whether the SQL Server chosen earlier can be reached,
 * either as Local System or with a typed user name and password. Callers set the static _sqlServer
 * and then read Instance. Instance hands back one shared form, refreshes its server label and
 * clears the last result. Both radio buttons route to TypeChanged, which shows or hides the
 * credential fields and moves the test button and result label to match. The test button sends a
 * connection string for the master database, the chosen mode and the credentials to
 * SQLWinAuthTest, then colours the result. Mouse events drag the window through the base form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Serilog;
using Dratavo.Connect.Common;

namespace Dratavo.Connect.Installer.Screens;

public class DBSQLTestUser : BaseInstallForm
{
    private static readonly ILogger Log = Serilog.Log.ForContext(typeof(DBSQLTestUser));
    private static DBSQLTestUser instance;
    /// <summary>
    /// Set from outside before Instance is read and used directly in the connection string; while
    /// it is null the label reads just "SQL Server: " with nothing after it.
    /// </summary>
    public static string _sqlServer = null;

    private System.ComponentModel.IContainer components;
    private Button btnBack;
    private Button btnViewLog;
    private Label label5;
    private RadioButton rbConnTypeOtherUser;
    private RadioButton rbConnTypeLocalSystem;
    private Label lblTestResult;
    private Button btnTest;
    private Label lblPassword;
    private TextBox txtPassword;
    private Label lblUsername;
    private TextBox txtUsername;
    private Label lblServer;

    private DBSQLTestUser()
    {
        this.InitializeComponent();

        StyleButton(btnBack, Dratavo.Connect.Installer.ButtonTypeEnum.NEXT);
        StyleButton(btnTest, Dratavo.Connect.Installer.ButtonTypeEnum.OTHER);
        // Clears any text the resource file gives the label, so the screen opens with no test
        // result.
        lblTestResult.Text = "";
    }

    internal static DBSQLTestUser Instance
    {
        get
        {
            // The screen is a single shared instance. TypeChanged runs only on first creation, to
            // lay out the controls for the default Local System choice.
            if (instance == null)
            {
                instance = new DBSQLTestUser();
                instance.TypeChanged();
            }

            // This runs on every access, because _sqlServer can change between visits. Each visit
            // also clears the previous test result.
            instance.lblServer.Text = "SQL Server: " + _sqlServer;
            instance.lblTestResult.Text = "";
            return instance;
        }
    }

    private void BtnViewLog_Click(object sender, EventArgs e)
    {
        ViewLog();
    }

    private void BtnBack_Click(object sender, EventArgs e)
    {
        Navigation.Back(this);
    }

    private void OnMouseDown(object sender, MouseEventArgs e)
    {
        base.MouseDownDrag(sender, e);
    }

    private void OnMouseMove(object sender, MouseEventArgs e)
    {
        base.MouseMoveDrag(sender, e);
    }

    private void OnMouseUp(object sender, MouseEventArgs e)
    {
        base.MouseUpDrag(sender, e);
    }

    private void DBSQLTestUser_Load(object sender, EventArgs e)
    {
    }

    private void btnTest_Click(object sender, EventArgs e)
    {
        lblTestResult.Text = "";

        (bool success, string result) = SQLWinAuthTest.Test(
            SQLHelper.BuildSQLConnectionStringLegacy(true, _sqlServer, "master").Item1,
            !this.rbConnTypeOtherUser.Checked,
            txtUsername.Text,
            txtPassword.Text);

        // On failure the label shows the text returned by the test, so the user sees the
        // connection error itself.
        this.lblTestResult.Text = success ? "Successfully connected" : result;
        this.lblTestResult.ForeColor = success ? ColorSuccess : ColorError;
    }

    private void rbConnTypeLocalSystem_CheckedChanged(object sender, EventArgs e)
    {
        // Switching between the options fires both radio handlers, so TypeChanged runs twice. This
        // is harmless because it only sets a fixed state.
        this.TypeChanged();
    }

    private void rbConnTypeOtherUser_CheckedChanged(object sender, EventArgs e)
    {
        this.TypeChanged();
    }

    private void TypeChanged()
    {
        if (this.rbConnTypeLocalSystem.Checked)
        {
            this.txtUsername.Visible = false;
            this.txtPassword.Visible = false;
            this.lblUsername.Visible = false;
            this.lblPassword.Visible = false;

            // The credential fields are hidden, so the button moves up from 395 to 255 to close
            // the gap. The result label stays aligned with the button's X position.
            this.btnTest.Location = new Point(this.btnTest.Location.X, 255);
            this.lblTestResult.Location = new Point(this.btnTest.Location.X, 300);
            this.lblTestResult.Text = "";
            return;
        }

        this.txtUsername.Visible = true;
        this.txtPassword.Visible = true;
        this.lblUsername.Visible = true;
        this.lblPassword.Visible = true;

        // The X position is left as the resources set it. The result label sits 55 pixels below
        // the button here, against 45 in the Local System layout.
        this.btnTest.Location = new Point(this.btnTest.Location.X, 395);
        this.lblTestResult.Location = new Point(this.btnTest.Location.X, 450);
        this.lblTestResult.Text = "";
    }

    /// <summary>
    /// Frees the designer container only on an explicit dispose, then lets the base form release
    /// its own resources.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
        {
            components.Dispose();
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Text, sizes and positions come from the form's resource file through ApplyResources. Local
    /// System is checked before its CheckedChanged handler is attached, so setting this default
    /// does not call TypeChanged.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DBSQLTestUser));
        this.btnViewLog = new Button();
        this.btnBack = new Button();
        this.label5 = new Label();
        this.rbConnTypeOtherUser = new RadioButton();
        this.rbConnTypeLocalSystem = new RadioButton();
        this.lblTestResult = new Label();
        this.btnTest = new Button();
        this.lblPassword = new Label();
        this.txtPassword = new TextBox();
        this.lblUsername = new Label();
        this.txtUsername = new TextBox();
        this.lblServer = new Label();
        this.SuspendLayout();
        //
        // btnViewLog
        //
        this.btnViewLog.BackColor = Color.White;
        this.btnViewLog.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(this.btnViewLog, "btnViewLog");
        this.btnViewLog.ForeColor = Color.SteelBlue;
        this.btnViewLog.Name = "btnViewLog";
        this.btnViewLog.UseVisualStyleBackColor = true;
        this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
        //
        // btnBack
        //
        this.btnBack.BackColor = Color.White;
        this.btnBack.FlatAppearance.BorderSize = 0;
        resources.ApplyResources(this.btnBack, "btnBack");
        this.btnBack.ForeColor = SystemColors.ControlDarkDark;
        this.btnBack.Name = "btnBack";
        this.btnBack.UseVisualStyleBackColor = true;
        this.btnBack.Click += new EventHandler(this.BtnBack_Click);
        //
        // label5
        //
        resources.ApplyResources(this.label5, "label5");
        this.label5.BackColor = SystemColors.ButtonHighlight;
        this.label5.Name = "label5";
        //
        // rbConnTypeOtherUser
        //
        resources.ApplyResources(this.rbConnTypeOtherUser, "rbConnTypeOtherUser");
        this.rbConnTypeOtherUser.Name = "rbConnTypeOtherUser";
        this.rbConnTypeOtherUser.UseVisualStyleBackColor = true;
        this.rbConnTypeOtherUser.CheckedChanged += new EventHandler(this.rbConnTypeOtherUser_CheckedChanged);
        //
        // rbConnTypeLocalSystem
        //
        resources.ApplyResources(this.rbConnTypeLocalSystem, "rbConnTypeLocalSystem");
        this.rbConnTypeLocalSystem.Checked = true;
        this.rbConnTypeLocalSystem.Name = "rbConnTypeLocalSystem";
        this.rbConnTypeLocalSystem.TabStop = true;
        this.rbConnTypeLocalSystem.UseVisualStyleBackColor = true;
        this.rbConnTypeLocalSystem.CheckedChanged += new EventHandler(this.rbConnTypeLocalSystem_CheckedChanged);
        //
        // lblTestResult
        //
        resources.ApplyResources(this.lblTestResult, "lblTestResult");
        this.lblTestResult.Name = "lblTestResult";
        //
        // btnTest
        //
        this.btnTest.BackColor = Color.LightSeaGreen;
        resources.ApplyResources(this.btnTest, "btnTest");
        this.btnTest.FlatAppearance.BorderSize = 0;
        this.btnTest.ForeColor = Color.White;
        this.btnTest.Name = "btnTest";
        this.btnTest.UseVisualStyleBackColor = false;
        this.btnTest.Click += new EventHandler(this.btnTest_Click);
        //
        // lblPassword
        //
        resources.ApplyResources(this.lblPassword, "lblPassword");
        this.lblPassword.Name = "lblPassword";
        //
        // txtPassword
        //
        resources.ApplyResources(this.txtPassword, "txtPassword");
        this.txtPassword.Name = "txtPassword";
        this.txtPassword.UseSystemPasswordChar = true;
        //
        // lblUsername
        //
        resources.ApplyResources(this.lblUsername, "lblUsername");
        this.lblUsername.Name = "lblUsername";
        //
        // txtUsername
        //
        resources.ApplyResources(this.txtUsername, "txtUsername");
        this.txtUsername.Name = "txtUsername";
        //
        // lblServer
        //
        resources.ApplyResources(this.lblServer, "lblServer");
        this.lblServer.Name = "lblServer";
        //
        // DBSQLTestUser
        //
        this.AutoScaleMode = AutoScaleMode.None;
        this.BackColor = SystemColors.ButtonHighlight;
        this.BackgroundImage = Properties.Resources.installer_background;
        resources.ApplyResources(this, "$this");
        this.Controls.Add(this.rbConnTypeOtherUser);
        this.Controls.Add(this.rbConnTypeLocalSystem);
        this.Controls.Add(this.lblTestResult);
        this.Controls.Add(this.btnTest);
        this.Controls.Add(this.lblPassword);
        this.Controls.Add(this.txtPassword);
        this.Controls.Add(this.lblUsername);
        this.Controls.Add(this.txtUsername);
        this.Controls.Add(this.lblServer);
        this.Controls.Add(this.label5);
        this.Controls.Add(this.btnViewLog);
        this.Controls.Add(this.btnBack);
        this.FormBorderStyle = FormBorderStyle.None;
        this.MaximizeBox = false;
        this.Name = "DBSQLTestUser";
        this.Load += new EventHandler(this.DBSQLTestUser_Load);
        this.MouseDown += new MouseEventHandler(this.OnMouseDown);
        this.MouseMove += new MouseEventHandler(this.OnMouseMove);
        this.MouseUp += new MouseEventHandler(this.OnMouseUp);
        this.ResumeLayout(false);
        this.PerformLayout();
    }
}
