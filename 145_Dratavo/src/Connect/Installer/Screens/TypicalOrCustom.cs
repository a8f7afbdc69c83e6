/*
 * An installer wizard screen where the user chooses a typical or a custom install. One shared
 * instance is built on first use; its constructor lays out the controls, styles the buttons and
 * collects the simulator service names. When Next is pressed with Typical selected, every service
 * config's Install flag is rewritten from that name set before navigation moves on. Back, Cancel,
 * View Log and the mouse handlers pass straight to helpers on the base form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Serilog;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Properties;
namespace Dratavo.Connect.Installer.Screens
{
    public class TypicalOrCustom : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext(typeof(TypicalOrCustom));

        /// <summary>
        /// Backing field for Instance; it stays null until the first read of Instance.
        /// </summary>
        private static TypicalOrCustom instance;

        /// <summary>
        /// Names of services that a typical install switches off. They are matched by exact,
        /// case-sensitive string against ServiceConfig.ServiceName, so those names must equal the
        /// enum member text.
        /// </summary>
        private static HashSet<string> exclusionsTypicalInstall = new HashSet<string>();

        private System.ComponentModel.IContainer components;
        private Label lblChoose;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private RadioButton rbTypical;
        private RadioButton rbCustom;
        private Label label2;
        private Label label1;
        private Label label3;

        /// <summary>
        /// Created on first access and reused afterwards, so the radio choice stays as left when
        /// the user returns to this screen.
        /// </summary>
        internal static TypicalOrCustom Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new TypicalOrCustom();
                }
                return instance;
            }

        }

        private TypicalOrCustom()
        {
            InitializeComponent();

            // This must come after InitializeComponent, because the button fields are null until
            // it creates them.
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            // Every enum member whose name starts with the simulator prefix is excluded, so new
            // simulator services need no change here. This runs once, because the constructor is
            // reached only through Instance.
            foreach (var srvName in Enum.GetValues<ServiceNamesEnum>())
            {
                var srvNameFull = srvName.ToString();
                if(srvNameFull.StartsWith("SOTICONNECTSIM"))
                {
                    exclusionsTypicalInstall.Add(srvNameFull);
                }
            }
        }

        /// <summary>
        /// Typical overwrites Install on every service config, replacing any earlier custom picks.
        /// Custom leaves the flags as they are. Always returns true, so Next always proceeds.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            if (rbTypical.Checked)
            {
                // IsTypicalInstall is not declared in this class. It is set here on each Next
                // press, so it always matches the radio button that was last confirmed.
                IsTypicalInstall = true;

                foreach (var serviceConfig in InstallerConfigs.ServiceConfigs.Values)
                {
                    // For example, a config whose ServiceName exactly matches a simulator enum
                    // member gets false. A name that differs only in letter case gets true.
                    if(exclusionsTypicalInstall.Contains(serviceConfig.ServiceName))
                    {
                        serviceConfig.Install = false;
                    }
                    else
                    {
                        serviceConfig.Install = true;
                    }
                }
            }
            else
            {
                // The choice is recorded, but the services' Install flags are left untouched.
                IsTypicalInstall = false;
            }
            return true;
        }

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        //Go back to the previous form
        private void BtnBack_Click(object sender, EventArgs e) =>
            Navigation.Back(this);

        //Go to the next form
        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (ValidateAndSaveChoices())
            {
                Navigation.Next(this);
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // Application.Exit runs only when the base helper MaybeExit returns true. Otherwise
            // this screen stays open.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// These three handlers are wired to the form's own mouse events in InitializeComponent.
        /// The form has no border.
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) =>
            MouseDownDrag(sender, e);

        private void OnMouseMove(object sender, MouseEventArgs e) =>
            MouseMoveDrag(sender, e);

        private void OnMouseUp(object sender, MouseEventArgs e) =>
            MouseUpDrag(sender, e);

        protected override void Dispose(bool disposing)
        {
            // components is disposed only when disposing is true and it is non-null. The base
            // disposal always runs afterwards.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// ApplyResources loads each control's text and layout from this form's resource file.
        /// rbTypical.Checked makes Typical the default choice. SuspendLayout and ResumeLayout group
        /// the layout work so it happens once.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TypicalOrCustom));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblChoose = new Label();
            rbTypical = new RadioButton();
            rbCustom = new RadioButton();
            label2 = new Label();
            label1 = new Label();
            label3 = new Label();
            SuspendLayout();
            // 
            // btnViewLog
            // 
            btnViewLog.BackColor = System.Drawing.Color.White;
            btnViewLog.Cursor = Cursors.Default;
            btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnViewLog, "btnViewLog");
            btnViewLog.ForeColor = System.Drawing.Color.SteelBlue;
            btnViewLog.Name = "btnViewLog";
            btnViewLog.UseVisualStyleBackColor = true;
            btnViewLog.Click += BtnViewLog_Click;
            // 
            // btnCancel
            // 
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += BtnCancel_Click;
            // 
            // btnBack
            // 
            btnBack.BackColor = System.Drawing.Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += BtnBack_Click;
            // 
            // btnNext
            // 
            btnNext.BackColor = System.Drawing.Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = System.Drawing.Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += BtnNext_Click;
            // 
            // lblChoose
            // 
            resources.ApplyResources(lblChoose, "lblChoose");
            lblChoose.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            lblChoose.Name = "lblChoose";
            // 
            // rbTypical
            // 
            resources.ApplyResources(rbTypical, "rbTypical");
            rbTypical.Checked = true;
            rbTypical.Name = "rbTypical";
            rbTypical.TabStop = true;
            rbTypical.UseVisualStyleBackColor = true;
            // 
            // rbCustom
            // 
            resources.ApplyResources(rbCustom, "rbCustom");
            rbCustom.Name = "rbCustom";
            rbCustom.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(label2, "label2");
            label2.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.ForeColor = System.Drawing.SystemColors.ControlDarkDark;
            label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // TypicalOrCustom
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = System.Drawing.SystemColors.ButtonHighlight;
            BackgroundImage = Resources.installer_background;
            Controls.Add(label3);
            Controls.Add(label1);
            Controls.Add(label2);
            Controls.Add(rbCustom);
            Controls.Add(rbTypical);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lblChoose);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "TypicalOrCustom";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
