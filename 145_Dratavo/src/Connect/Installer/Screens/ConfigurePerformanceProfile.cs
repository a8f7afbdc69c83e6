/*
 * Runs one installer wizard step where the user picks a Small, Large or Distributed performance
 * profile. When the form loads, it computes a recommended profile on a background thread, and on
 * an update it also reads the stored profile and retention JSON from the management database.
 * Every change of radio button rebuilds the read-only list of affected settings from the current
 * and newly selected profiles. Next stores the chosen profile in the shared installer
 * configuration before moving on.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using Serilog;

using Dratavo.Connect.Installer.Common;
using Dratavo.Connect.Installer.Common.Actions;
using Dratavo.Connect.Installer.Common.Configuration;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Installer step that lets the user choose a database performance profile
    /// and shows a read-only list of settings that will be adjusted.
    /// </summary>
    public class ConfigurePerformanceProfile : BaseInstallForm
    {
        private static readonly ILogger Log = Serilog.Log.ForContext<ConfigurePerformanceProfile>();

        /// <summary>
        /// Created on first access to Instance and reused afterwards, so the fields below keep
        /// their values if the user leaves this step and comes back.
        /// </summary>
        private static ConfigurePerformanceProfile instance;
        /// <summary>
        /// Profile read from the database on an update; it is null on a fresh install, when the
        /// stored value is missing or does not parse, or after a load failure.
        /// </summary>
        private PerformanceProfileType? currentProfile;
        private string currentRetentionJson;

        private IContainer components;
        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private Label lblTitle;
        private Label lblSubtitle;
        private Label lblRecommendation;
        private RadioButton rbSmall;
        private RadioButton rbLarge;
        private RadioButton rbDistributed;
        private Label lblAffectedSettings;
        private Label lblProfileDescription;
        private ListView lstAffectedSettings;
        private ColumnHeader colCategory;
        private ColumnHeader colSettingName;
        private ColumnHeader colCurrentValue;
        private ColumnHeader colNewValue;

        /// <summary>
        /// Each radio button gets the same handler, so switching from one button to another can
        /// refresh the list once for the button that clears and once for the one that sets.
        /// </summary>
        private ConfigurePerformanceProfile()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            rbSmall.CheckedChanged += OnProfileRadioCheckedChanged;
            rbLarge.CheckedChanged += OnProfileRadioCheckedChanged;
            rbDistributed.CheckedChanged += OnProfileRadioCheckedChanged;

            Load += PrepopulateInputs;
        }

        internal static ConfigurePerformanceProfile Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigurePerformanceProfile();
                }

                return instance;
            }
        }

        /// <summary>
        /// This is an async void Load handler, so the catch below is the only place its failures
        /// are handled; any failure falls back to Small with no current values.
        /// </summary>
        private async void PrepopulateInputs(object sender, EventArgs e)
        {
            try
            {
                Cursor = Cursors.WaitCursor;
                InstallerConfigs configs = InstallerConfigs;

                // Runs on the thread pool so the hardware check does not block the UI, and the
                // await resumes on the UI thread before labels are set.
                PerformanceProfileType recommended = await System.Threading.Tasks.Task.Run(HardwareProfileEvaluator.GetRecommendedProfile);
                lblRecommendation.Text = string.Format(Resources.PerformanceProfile_RecommendationMessage, recommended.ToDisplayName());

                if (configs.SetupMethod.IsUpdate())
                {
                    // Only the first tuple item, the connection string, is used here.
                    string connStr = configs.GetConnectionStringFromConfig("DratavoConnectManagementServer").Item1;
                    string raw = await Dratavo.Connect.Common.SQLHelper.GetApplicationConfigFromDbAsync(connStr, "performanceProfile");
                    currentRetentionJson = await Dratavo.Connect.Common.SQLHelper.GetSettingJsonFromDbAsync(connStr, "DatabaseTruncationConfig");
                    // The parse ignores case, and a numeric string also parses into the enum; any
                    // value that does not parse falls back to the recommendation.
                    if (!string.IsNullOrWhiteSpace(raw) && Enum.TryParse(raw, ignoreCase: true, out PerformanceProfileType current))
                    {
                        // Both fields are assigned before SetSelectedProfile, because the
                        // CheckedChanged events it fires call RefreshAffectedSettings, which reads
                        // them.
                        currentProfile = current;
                        SetSelectedProfile(current);
                    }
                    else
                    {
                        currentProfile = null;
                        SetSelectedProfile(recommended);
                    }
                }
                else
                {
                    currentProfile = null;
                    currentRetentionJson = null;
                    SetSelectedProfile(recommended);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Could not pre-populate performance profile screen; defaulting to Small");
                currentProfile = null;
                currentRetentionJson = null;
                SetSelectedProfile(PerformanceProfileType.Small);
            }
            finally
            {
                // Runs on both the success path and the failure path, so the list also reflects
                // the final selection even when no radio button changed.
                RefreshAffectedSettings();
                Cursor = Cursors.Default;
            }
        }

        private void OnProfileRadioCheckedChanged(object sender, EventArgs e)
        {
            RefreshAffectedSettings();
        }

        private void RefreshAffectedSettings()
        {
            // Setting ListView items between BeginUpdate and EndUpdate avoids redrawing the list
            // once per row.
            PerformanceProfileType newProfile = GetSelectedProfile();

            lblProfileDescription.Text = PerformanceProfileDisplayCatalog.GetDescription(newProfile);

            lstAffectedSettings.BeginUpdate();
            lstAffectedSettings.Items.Clear();
            // Each row becomes one list item with four columns: category, name, current value and
            // new value.
            foreach (var row in PerformanceProfileDisplayCatalog.BuildRows(currentProfile, newProfile, currentRetentionJson))
            {
                var item = new System.Windows.Forms.ListViewItem(row.Category);
                item.SubItems.Add(row.Name);
                item.SubItems.Add(row.CurrentValue);
                item.SubItems.Add(row.NewValue);
                lstAffectedSettings.Items.Add(item);
            }
            lstAffectedSettings.EndUpdate();
        }

        /// <summary>
        /// All three buttons are assigned, so the requested profile ends up as the only one
        /// checked, whatever was checked before.
        /// </summary>
        private void SetSelectedProfile(PerformanceProfileType profile)
        {
            rbSmall.Checked = profile == PerformanceProfileType.Small;
            rbLarge.Checked = profile == PerformanceProfileType.Large;
            rbDistributed.Checked = profile == PerformanceProfileType.Distributed;
        }

        /// <summary>
        /// When no button is checked, for example before Load has run, this falls back to Small.
        /// </summary>
        private PerformanceProfileType GetSelectedProfile()
        {
            if (rbLarge.Checked)
            {
                return PerformanceProfileType.Large;
            }

            if (rbDistributed.Checked)
            {
                return PerformanceProfileType.Distributed;
            }

            return PerformanceProfileType.Small;
        }

        /// <summary>
        /// The choice goes into the shared InstallerConfigs so later steps can read it. The method
        /// returns true in every case, so Next always goes forward.
        /// </summary>
        private bool ValidateAndSaveChoices()
        {
            InstallerConfigs.SelectedPerformanceProfile = GetSelectedProfile();
            return true;
        }

        #region Buttons and Events

        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        #region NAV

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
            // Exits only if MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        #endregion NAV

        #region INSTALLER MOVE WINDOW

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

        #endregion INSTALLER MOVE WINDOW

        #endregion Buttons and Events

        /// <summary>
        /// Disposes the designer component container before the base form cleanup runs.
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
        /// Designer layout code. ApplyResources reads text, size and position for each control from
        /// the form's resource file, then explicit colours and event hooks are added. This includes
        /// the mouse handlers that let the user drag the borderless window.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePerformanceProfile));
            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblTitle = new Label();
            lblSubtitle = new Label();
            lblRecommendation = new Label();
            rbSmall = new RadioButton();
            rbLarge = new RadioButton();
            rbDistributed = new RadioButton();
            lblAffectedSettings = new Label();
            lstAffectedSettings = new ListView();
            colCategory = new ColumnHeader();
            colSettingName = new ColumnHeader();
            colCurrentValue = new ColumnHeader();
            colNewValue = new ColumnHeader();
            lblProfileDescription = new Label();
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
            // lblTitle
            //
            resources.ApplyResources(lblTitle, "lblTitle");
            lblTitle.Name = "lblTitle";
            //
            // lblSubtitle
            //
            resources.ApplyResources(lblSubtitle, "lblSubtitle");
            lblSubtitle.Name = "lblSubtitle";
            //
            // lblRecommendation
            //
            resources.ApplyResources(lblRecommendation, "lblRecommendation");
            lblRecommendation.ForeColor = Color.SteelBlue;
            lblRecommendation.Name = "lblRecommendation";
            //
            // rbSmall
            //
            resources.ApplyResources(rbSmall, "rbSmall");
            rbSmall.Name = "rbSmall";
            rbSmall.UseVisualStyleBackColor = true;
            //
            // rbLarge
            //
            resources.ApplyResources(rbLarge, "rbLarge");
            rbLarge.Name = "rbLarge";
            rbLarge.UseVisualStyleBackColor = true;
            //
            // rbDistributed
            //
            resources.ApplyResources(rbDistributed, "rbDistributed");
            rbDistributed.Name = "rbDistributed";
            rbDistributed.UseVisualStyleBackColor = true;
            //
            // lblAffectedSettings
            //
            resources.ApplyResources(lblAffectedSettings, "lblAffectedSettings");
            lblAffectedSettings.Name = "lblAffectedSettings";
            //
            // lstAffectedSettings
            //
            lstAffectedSettings.BackColor = Color.WhiteSmoke;
            lstAffectedSettings.BorderStyle = BorderStyle.FixedSingle;
            lstAffectedSettings.Columns.AddRange(new ColumnHeader[] { colCategory, colSettingName, colCurrentValue, colNewValue });
            lstAffectedSettings.ForeColor = Color.DimGray;
            lstAffectedSettings.FullRowSelect = true;
            lstAffectedSettings.GridLines = true;
            lstAffectedSettings.HideSelection = true;
            resources.ApplyResources(lstAffectedSettings, "lstAffectedSettings");
            lstAffectedSettings.MultiSelect = false;
            lstAffectedSettings.Name = "lstAffectedSettings";
            lstAffectedSettings.UseCompatibleStateImageBehavior = false;
            lstAffectedSettings.View = View.Details;
            //
            // colCategory
            //
            resources.ApplyResources(colCategory, "colCategory");
            //
            // colSettingName
            //
            resources.ApplyResources(colSettingName, "colSettingName");
            //
            // colCurrentValue
            //
            resources.ApplyResources(colCurrentValue, "colCurrentValue");
            //
            // colNewValue
            //
            resources.ApplyResources(colNewValue, "colNewValue");
            //
            // lblProfileDescription
            //
            lblProfileDescription.ForeColor = Color.DimGray;
            resources.ApplyResources(lblProfileDescription, "lblProfileDescription");
            lblProfileDescription.Name = "lblProfileDescription";
            //
            // ConfigurePerformanceProfile
            //
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImage = Resources.installer_background;
            Controls.Add(rbDistributed);
            Controls.Add(rbLarge);
            Controls.Add(rbSmall);
            Controls.Add(lblRecommendation);
            Controls.Add(lblSubtitle);
            Controls.Add(lblTitle);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lstAffectedSettings);
            Controls.Add(lblAffectedSettings);
            Controls.Add(lblProfileDescription);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigurePerformanceProfile";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
