/*
 * Offers a choice between changing the connection on the local offline server only and changing it
 * across the active cluster, and stores that choice in InstallerConfigs when the user moves on.
 * The form is a lazily created single instance whose designer layout makes the active cluster
 * option the default. Navigation, log viewing, cancel and window dragging are passed to base form
 * helpers.
 */
#nullable enable

using System.ComponentModel;
using Serilog;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Screen choosing whether the connection change targets only the local offline server or the
    /// whole active cluster.
    /// </summary>
    public class ChangeDbConnStringOptions : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<ChangeDbConnStringOptions>();

        private static ChangeDbConnStringOptions? instance;
        private IContainer? components;
        private Button btnNext;
        private Button btnCancel;
        private Button btnBack;
        private Button btnViewLog;
        private Label label5;
        private RadioButton rbLocalOfflineMs;
        private RadioButton rbActiveMs;
        private Label label3;

        /// <summary>
        /// Private so callers go through Instance; styling follows InitializeComponent because the
        /// buttons are created there.
        /// </summary>
        private ChangeDbConnStringOptions()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        /// <summary>
        /// Single shared instance, created on first access; unlike the other screen it keeps the
        /// previous radio selection when revisited.
        /// </summary>
        internal static ChangeDbConnStringOptions Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChangeDbConnStringOptions();
                }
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

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // True only when the local offline option is selected; the active cluster option is
            // checked by default, so this starts out false.
            InstallerConfigs.SQLChangeConnInfoIsLocalInstanceOnly = rbLocalOfflineMs.Checked;
            Navigation.Next(this);
        }

        /// <summary>
        /// Application.Exit runs only when MaybeExit returns true.
        /// </summary>
        private void BtnCancel_Click(object sender, EventArgs e)
        {
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        /// <summary>
        /// The three drag handlers forward to base helpers so the borderless form can still be
        /// moved with the mouse.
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

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout; both radio buttons sit directly on this form, so checking one unchecks
        /// the other.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeDbConnStringOptions));
            btnNext = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnViewLog = new Button();
            label5 = new Label();
            rbLocalOfflineMs = new RadioButton();
            rbActiveMs = new RadioButton();
            label3 = new Label();
            SuspendLayout();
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
            // btnCancel
            // 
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
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.BackColor = SystemColors.ButtonHighlight;
            label5.Name = "label5";
            // 
            // rbLocalOfflineMs
            // 
            resources.ApplyResources(rbLocalOfflineMs, "rbLocalOfflineMs");
            rbLocalOfflineMs.Name = "rbLocalOfflineMs";
            rbLocalOfflineMs.UseVisualStyleBackColor = true;
            // 
            // rbActiveMs
            // 
            resources.ApplyResources(rbActiveMs, "rbActiveMs");
            rbActiveMs.Checked = true;
            rbActiveMs.Name = "rbActiveMs";
            rbActiveMs.TabStop = true;
            rbActiveMs.UseVisualStyleBackColor = true;
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // ChangeDbConnStringOptions
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImage = Properties.Resources.installer_background;
            Controls.Add(label3);
            Controls.Add(rbActiveMs);
            Controls.Add(rbLocalOfflineMs);
            Controls.Add(label5);
            Controls.Add(btnViewLog);
            Controls.Add(btnBack);
            Controls.Add(btnCancel);
            Controls.Add(btnNext);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ChangeDbConnStringOptions";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
