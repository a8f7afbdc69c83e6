/*
 * Lets the user check, before moving on, that the SQL Server connection settings held in
 * InstallerConfigs work on the local instance and on every remote instance in the cluster. The
 * validate button first initializes the cluster connection on the UI thread. It then locks the
 * buttons and runs a validate-only connection change on a thread-pool task, whose result is
 * marshalled back to the UI thread, shown as one grid row per instance and folded into
 * validationPassed. That flag, backgroundActivityInProgress and the ignore-errors check box decide
 * through CanProceed whether Next is enabled, and Next stores the ignore-errors choice for later
 * steps.
 */
#nullable enable

using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.ManagementServer.WebEntities.Cluster;
using System.ComponentModel;
using Dratavo.Connect.Installer.Properties;
using System.Threading.Tasks;

namespace Dratavo.Connect.Installer.Screens
{
    /// <summary>
    /// Screen that checks the configured database connection against every server instance in the
    /// active cluster before the change proceeds.
    /// </summary>
    public class ChangeDbConnStringActiveMs : BaseInstallForm
    {
        /// <summary>
        /// Lazily created form returned by every access to Instance.
        /// </summary>
        private static ChangeDbConnStringActiveMs? instance;
        private bool validationPassed;
        private bool backgroundActivityInProgress; // for blocking user interactions while validating the connection
        private IContainer? components;
        private Button btnNext;
        private Button btnCancel;
        private Button btnBack;
        private Button btnViewLog;
        private Label label5;
        private CheckBox cbIgnoreErrors;
        private Button btnValidate;
        private Label label3;
        private DataGridView dgvMssValidationResults;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Type;
        private Label label1;
        private Label label2;
        private Label label4;
        private Label label6;
        private TextBox txtServer;
        private TextBox txtUsername;
        private CheckBox cbWinSecurity;

        /// <summary>
        /// Next is allowed only when no validation is running and either the last validation passed
        /// or the user chose to ignore errors.
        /// </summary>
        private bool CanProceed => !backgroundActivityInProgress && (cbIgnoreErrors.Checked || validationPassed);

        /// <summary>
        /// Private so callers go through Instance; the buttons are styled after InitializeComponent
        /// because only then do they exist.
        /// </summary>
        private ChangeDbConnStringActiveMs()
        {
            InitializeComponent();
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
        }

        internal static ChangeDbConnStringActiveMs Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ChangeDbConnStringActiveMs();
                }
                // Runs on every access, not just on creation, so each visit to the screen reloads
                // the configured connection and discards earlier validation results.
                instance.CustomizeComponent();
                return instance;
            }
        }

        private void CustomizeComponent()
        {
            // These controls show what will be validated, but validation reads InstallerConfigs
            // directly, not these read-only text boxes.
            cbWinSecurity.Checked = InstallerConfigs.SQLIntegratedSecurity;
            txtServer.Text = InstallerConfigs.SQLServerHost;
            // With integrated security the username box stays blank even if a SQL username is
            // stored.
            txtUsername.Text = InstallerConfigs.SQLIntegratedSecurity ? string.Empty : InstallerConfigs.SQLUsername;

            dgvMssValidationResults.Rows.Clear();
            validationPassed = false;

            // Resets backgroundActivityInProgress and unlocks Back and Validate so the screen
            // opens in an idle state.
            BackgroundActivityStopped();
            btnNext.Enabled = CanProceed;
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
            // Recorded so the later step knows whether the change may be applied without a
            // successful validation.
            InstallerConfigs.SQLChangeConnInfoAcceptWithoutValidation = cbIgnoreErrors.Checked;
            Navigation.Next(this);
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

        /// <summary>
        /// Initialization of the cluster connection is a direct call on the UI thread, so the form
        /// waits for it; only the connection check itself is moved to the background.
        /// </summary>
        private void OnValidationButtonClick(object sender, EventArgs e)
        {
            // The cluster connection must be initialized first; on failure nothing is cleared and
            // no background work starts.
            ClusterizationOperationResult initResult = InitializeMsConnection(null);
            if (!initResult.IsSuccess)
            {
                var message = initResult.ErrorMessage;
                // A null or empty error message shows the bare resource text; otherwise the detail
                // follows after a colon.
                SetError(string.IsNullOrEmpty(message)
                    ? Resources.Sql_ChangeConnStr_FailedToConnectToMs
                    : Resources.Sql_ChangeConnStr_FailedToConnectToMs + ": " + message);
                return;
            }

            // Clear the previous outcome before starting so a stale pass cannot enable Next while
            // the new check runs.
            validationPassed = false;
            dgvMssValidationResults.Rows.Clear();

            // Locks Back, Next and Validate so a second validation cannot start and the user
            // cannot leave while this one runs.
            BackgroundActivityStarted();
            // Runs off the UI thread so the form stays responsive; completion is reported through
            // UpdateValidationResults, which also re-enables the buttons.
            _ = Task.Run(ValidationContinuousProcessAsync);
        }

        /// <summary>
        /// Exceptions from the cluster call are caught and passed on rather than thrown, so
        /// UpdateValidationResults is reached on success and on failure, and the buttons get
        /// unlocked in both cases.
        /// </summary>
        private async Task ValidationContinuousProcessAsync()
        {
            // ValidateOnly asks every instance, local and remote, to check the connection without
            // applying it.
            var connectionInfo = new SqlServerConnectionUpdateInfo
            {
                UseIntegratedSecurity = InstallerConfigs.SQLIntegratedSecurity,
                ServerName = InstallerConfigs.SQLServerHost,
                UserName = InstallerConfigs.SQLUsername,
                UserPassword = InstallerConfigs.SQLPassword,
                AcceptWithoutValidation = false,
                ValidateOnly = true,
                ApplyToLocalInstance = true,
                ApplyToRemoteInstances = true
            };

            ClusterizationOperationResult<SqlServerConnectionUpdateResult>? result = null;
            Exception? validationException = null;

            try
            {
                // ConfigureAwait(false) keeps the continuation on the pool thread;
                // UpdateValidationResults does the switch back to the UI thread.
                result = await ClusterizationService.Value.TryChangeSqlServerConnectionInformationAsync(connectionInfo).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                validationException = ex;
                result = null;
            }

            UpdateValidationResults(result, validationException);
        }

        /// <summary>
        /// Turns the cluster response into grid rows and the validationPassed flag. Example:
        /// instance names A, B and C, with per-instance results A available and B
        /// update-not-required, give rows A Valid, B update-not-required and C N/A, and
        /// validationPassed ends false because C never reported. Had C reported with
        /// ServerAvailable false, it would show Failed and still fail validation.
        /// </summary>
        private void UpdateValidationResults(ClusterizationOperationResult<SqlServerConnectionUpdateResult>? results, Exception? validationException)
        {
            // Validation finishes on a thread-pool thread, so grid and button updates are
            // marshalled back to the UI thread before touching controls.
            if (InvokeRequired)
            {
                // Invoke blocks the worker until the UI thread has run the nested call, which then
                // takes the non-marshalled path below.
                Invoke(() => UpdateValidationResults(results, validationException));
                return;
            }

            // Buttons are re-enabled before any early return so an exception or empty result never
            // leaves the screen locked.
            BackgroundActivityStopped();

            // validationPassed was set false when this run started, so an exception leaves Next
            // disabled unless errors are ignored.
            if (validationException != null)
            {
                // The null-forgiving operator is redundant here since the enclosing check already
                // excludes null.
                var message = validationException!.Message;
                SetError(string.IsNullOrEmpty(message)
                    ? Resources.Sql_ChangeConnStr_FailedToValidate
                    : Resources.Sql_ChangeConnStr_FailedToConnectToMs + ": " + message);
                return;
            }

            // A result without per-instance data or instance names leaves the grid empty and
            // validationPassed false, so Next stays disabled unless errors are ignored.
            if (results?.Result?.PerInstanceResults == null || results?.Result?.InstanceNames == null)
            {
                return;
            }

            // Cleared again so the grid holds only rows from this result.
            dgvMssValidationResults.Rows.Clear();
            // Start from every known instance name; names never reported back are removed below
            // only when a per-instance result arrives for them.
            HashSet<string> remainingInstanceNames = [.. results!.Result.InstanceNames];
            // Start as passed and let any unavailable server or unreported instance clear it; an
            // empty instance list with no results therefore passes.
            validationPassed = true;

            foreach (SqlServerConnectionUpdateIndividualResult result in results.Result.PerInstanceResults)
            {
                // Remove returns false for a name absent from the instance list; such a result
                // still gets its own row.
                _ = remainingInstanceNames.Remove(result.InstanceName);

                string message;
                // Instances that need no update are listed but never count against
                // validationPassed.
                if (result.UpdateNotRequired)
                {
                    message = Resources.Sql_ChangeConnStr_UpdateNotRequired;
                }
                else
                {
                    message = result.ServerAvailable ? Resources.Sql_ChangeConnStr_Valid : Resources.Sql_ChangeConnStr_Failed;
                    // &= keeps the flag false once any instance has failed, whatever later
                    // instances report.
                    validationPassed &= result.ServerAvailable;
                }

                // Cells follow the designer column order: instance name first, status message
                // second.
                _ = dgvMssValidationResults.Rows.Add(result.InstanceName, message);
            }

            // An instance named by the cluster but missing from the per-instance results is shown
            // as not applicable and fails validation.
            foreach (var instanceName in remainingInstanceNames)
            {
                _ = dgvMssValidationResults.Rows.Add(instanceName, Resources.Sql_ChangeConnStr_NA);
                validationPassed = false;
            }

            // Needed because BackgroundActivityStopped ran before validationPassed was recomputed
            // above.
            btnNext.Enabled = CanProceed;
        }

        private void SetError(string errorText)
        {
            _ = MessageBox.Show(errorText, Resources.Sql_ChangeConnStr_Error);
        }

        /// <summary>
        /// backgroundActivityInProgress is written only here and in BackgroundActivityStopped, so
        /// these two must stay paired around any background work.
        /// </summary>
        private void BackgroundActivityStarted()
        {
            backgroundActivityInProgress = true;
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            btnValidate.Enabled = false;
        }

        private void BackgroundActivityStopped()
        {
            backgroundActivityInProgress = false;
            btnBack.Enabled = true;
            // Must come after the flag is cleared, since CanProceed reads it.
            btnNext.Enabled = CanProceed;
            btnValidate.Enabled = true;
        }

        /// <summary>
        /// Ticking the box enables Next at once, even with failed or no validation, unless a
        /// validation is running.
        /// </summary>
        private void cbIgnoreErrors_CheckedChanged(object sender, EventArgs e)
        {
            btnNext.Enabled = CanProceed;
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
        /// Designer layout: texts, positions and sizes come from the form's resource file through
        /// ApplyResources, and the event handlers are wired here.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ChangeDbConnStringActiveMs));
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            btnNext = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnViewLog = new Button();
            label5 = new Label();
            cbIgnoreErrors = new CheckBox();
            btnValidate = new Button();
            label3 = new Label();
            dgvMssValidationResults = new DataGridView();
            Column2 = new DataGridViewTextBoxColumn();
            Type = new DataGridViewTextBoxColumn();
            label1 = new Label();
            label2 = new Label();
            label4 = new Label();
            label6 = new Label();
            txtServer = new TextBox();
            txtUsername = new TextBox();
            cbWinSecurity = new CheckBox();
            ((ISupportInitialize)dgvMssValidationResults).BeginInit();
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
            // cbIgnoreErrors
            // 
            resources.ApplyResources(cbIgnoreErrors, "cbIgnoreErrors");
            cbIgnoreErrors.Name = "cbIgnoreErrors";
            cbIgnoreErrors.UseVisualStyleBackColor = true;
            cbIgnoreErrors.CheckedChanged += cbIgnoreErrors_CheckedChanged;
            // 
            // btnValidate
            // 
            btnValidate.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnValidate, "btnValidate");
            btnValidate.FlatAppearance.BorderSize = 0;
            btnValidate.ForeColor = Color.White;
            btnValidate.Name = "btnValidate";
            btnValidate.UseVisualStyleBackColor = false;
            btnValidate.Click += OnValidationButtonClick;
            // 
            // label3
            // 
            resources.ApplyResources(label3, "label3");
            label3.Name = "label3";
            // 
            // dgvMssValidationResults
            // 
            dgvMssValidationResults.AllowUserToAddRows = false;
            dgvMssValidationResults.AllowUserToDeleteRows = false;
            dgvMssValidationResults.AllowUserToResizeColumns = false;
            dgvMssValidationResults.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Segoe UI Semibold", 10F, FontStyle.Bold);
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Control;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            dgvMssValidationResults.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            dgvMssValidationResults.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            dgvMssValidationResults.Columns.AddRange(new DataGridViewColumn[] { Column2, Type });
            dgvMssValidationResults.EnableHeadersVisualStyles = false;
            resources.ApplyResources(dgvMssValidationResults, "dgvMssValidationResults");
            dgvMssValidationResults.MultiSelect = false;
            dgvMssValidationResults.Name = "dgvMssValidationResults";
            dgvMssValidationResults.RowHeadersVisible = false;
            dgvMssValidationResults.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            dgvMssValidationResults.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // 
            // Column2
            // 
            Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(Column2, "Column2");
            Column2.Name = "Column2";
            Column2.ReadOnly = true;
            Column2.Resizable = DataGridViewTriState.False;
            // 
            // Type
            // 
            resources.ApplyResources(Type, "Type");
            Type.Name = "Type";
            Type.ReadOnly = true;
            Type.Resizable = DataGridViewTriState.False;
            // 
            // label1
            // 
            resources.ApplyResources(label1, "label1");
            label1.Name = "label1";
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
            // label6
            // 
            resources.ApplyResources(label6, "label6");
            label6.Name = "label6";
            // 
            // txtServer
            // 
            resources.ApplyResources(txtServer, "txtServer");
            txtServer.Name = "txtServer";
            txtServer.ReadOnly = true;
            // 
            // txtUsername
            // 
            resources.ApplyResources(txtUsername, "txtUsername");
            txtUsername.Name = "txtUsername";
            txtUsername.ReadOnly = true;
            // 
            // cbWinSecurity
            // 
            resources.ApplyResources(cbWinSecurity, "cbWinSecurity");
            cbWinSecurity.Name = "cbWinSecurity";
            cbWinSecurity.UseVisualStyleBackColor = true;
            // 
            // ChangeDbConnStringActiveMs
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.White;
            BackgroundImage = Resources.installer_background;
            Controls.Add(cbWinSecurity);
            Controls.Add(txtUsername);
            Controls.Add(txtServer);
            Controls.Add(label6);
            Controls.Add(label4);
            Controls.Add(label2);
            Controls.Add(label1);
            Controls.Add(dgvMssValidationResults);
            Controls.Add(label3);
            Controls.Add(btnValidate);
            Controls.Add(cbIgnoreErrors);
            Controls.Add(label5);
            Controls.Add(btnViewLog);
            Controls.Add(btnBack);
            Controls.Add(btnCancel);
            Controls.Add(btnNext);
            ForeColor = SystemColors.ControlText;
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ChangeDbConnStringActiveMs";
            MouseDown += OnMouseDown;
            MouseMove += OnMouseMove;
            MouseUp += OnMouseUp;
            ((ISupportInitialize)dgvMssValidationResults).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
