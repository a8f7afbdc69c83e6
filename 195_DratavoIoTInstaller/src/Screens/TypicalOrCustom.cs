/*
 * Shows the installer screen where the user picks a typical or a custom install, as a single form
 * created on first use. Pressing Next records the choice in IsTypicalInstall; a typical choice
 * also marks every entry in InstallerConfigs.ServiceConfigs for install, and then Navigation moves
 * on. Back, Cancel, View Log and window dragging are passed to shared helper methods.
 */
using Dratavo.IoT.Installer.Common;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    public class TypicalOrCustom : BaseInstallForm
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger("Installer");

        // Singleton pattern
        private static TypicalOrCustom instance;

        private IContainer components;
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

        private TypicalOrCustom()
        {
            InitializeComponent();
            
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        internal static TypicalOrCustom Instance
        {
            get
            {
                // Created on first access and then reused, so the radio choice persists when the
                // user navigates back to this screen.
                if (instance == null)
                {
                    instance = new TypicalOrCustom();
                }

                return instance;
            }
        }
        
        private bool ValidateAndSaveChoices()
        {
            // Typical sets Install on every service config. Custom only clears the flag and leaves
            // each Install value as it was, for example still true from an earlier typical pass.
            if (rbTypical.Checked)
            {
                IsTypicalInstall = true;

                foreach(var service in InstallerConfigs.ServiceConfigs.Values)
                {
                    service.Install = true;
                }
            }
            else
            {
                IsTypicalInstall = false;
            }

            // No choice can be invalid here, so this always returns true and Next always advances.
            return true;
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
        #region Form Drag

        /// <summary>
        /// The form is borderless, so mouse events are forwarded to the drag helpers to let the
        /// user move it.
        /// </summary>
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
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// rbTypical starts checked, so typical is the default. Both radio buttons sit directly on
        /// the form, so checking one clears the other.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(TypicalOrCustom));
            this.btnViewLog = new Button();
            this.btnCancel = new Button();
            this.btnBack = new Button();
            this.btnNext = new Button();
            this.lblChoose = new Label();
            this.rbTypical = new RadioButton();
            this.rbCustom = new RadioButton();
            this.label2 = new Label();
            this.label1 = new Label();
            this.label3 = new Label();
            this.SuspendLayout();
            // 
            // btnViewLog
            // 
            this.btnViewLog.BackColor = Color.White;
            this.btnViewLog.Cursor = Cursors.Default;
            this.btnViewLog.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnViewLog, "btnViewLog");
            this.btnViewLog.ForeColor = Color.SteelBlue;
            this.btnViewLog.Name = "btnViewLog";
            this.btnViewLog.UseVisualStyleBackColor = true;
            this.btnViewLog.Click += new EventHandler(this.BtnViewLog_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.ForeColor = SystemColors.ControlDarkDark;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new EventHandler(this.BtnCancel_Click);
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
            // btnNext
            // 
            this.btnNext.BackColor = Color.LightSeaGreen;
            this.btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(this.btnNext, "btnNext");
            this.btnNext.ForeColor = Color.White;
            this.btnNext.Name = "btnNext";
            this.btnNext.UseVisualStyleBackColor = true;
            this.btnNext.Click += new EventHandler(this.BtnNext_Click);
            // 
            // lblChoose
            // 
            resources.ApplyResources(this.lblChoose, "lblChoose");
            this.lblChoose.ForeColor = SystemColors.ControlDarkDark;
            this.lblChoose.Name = "lblChoose";
            // 
            // rbTypical
            // 
            resources.ApplyResources(this.rbTypical, "rbTypical");
            this.rbTypical.Checked = true;
            this.rbTypical.Name = "rbTypical";
            this.rbTypical.TabStop = true;
            this.rbTypical.UseVisualStyleBackColor = true;
            // 
            // rbCustom
            // 
            resources.ApplyResources(this.rbCustom, "rbCustom");
            this.rbCustom.Name = "rbCustom";
            this.rbCustom.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.ForeColor = SystemColors.ControlDarkDark;
            this.label2.Name = "label2";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.ForeColor = SystemColors.ControlDarkDark;
            this.label1.Name = "label1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // TypicalOrCustom
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.ButtonHighlight;
            this.BackgroundImage = Properties.Resources.installer_background;
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.rbCustom);
            this.Controls.Add(this.rbTypical);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblChoose);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "TypicalOrCustom";
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
