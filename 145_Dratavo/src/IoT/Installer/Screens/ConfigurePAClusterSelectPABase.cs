/*
 * A Windows Forms installer screen that lists the protocol adapters offered for clustering, lets
 * the user tick one, and checks that it is compatible with the cluster before moving on. Loading
 * the list and checking an adapter each run on a thread-pool task. StartBackgroundActivity first
 * disables the controls. The task then calls ClusterizationService and hands its result back
 * through ThreadSafeGUI.InvokeIfRequired, which either fills the grid or stores the choice in
 * InstallerConfigs and navigates forward. Subclass constructors call FirstTimeInitialize, and
 * RefreshInstance starts a load.
 */
using Serilog;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Deployment;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dratavo.IoT.Installer.Screens
{
    /// <summary>
    /// Subclasses override ServiceName, ClusterizationCustomization and
    /// DeserializeAndProcessCompatibilityResult. The base versions return defaults or null, and a
    /// null validation result is caught in ProcessPaCompatibilityCheckingResults and reported as a
    /// failed check.
    /// </summary>
    public class ConfigurePAClusterSelectPABase : BaseInstallForm
    {
        protected static readonly ILogger Log = Serilog.Log.ForContext(typeof(ConfigurePAClusterSelectPABase));

        /// <summary>
        /// Static role captions, shared by every instance. RefreshInstance assigns them, and
        /// SetPaList reads them when it fills the third column.
        /// </summary>
        private static string PaRoleStandaloneTitle;
        private static string PaRoleClustereTitle;



        /// <summary>
        /// Chooses the text and colour that SetInfoMessage shows; None clears the label.
        /// </summary>
        private enum InfoMessageIds
        {
            None,
            CanNotRequestPaList,
            CompatibilityValidationException,
            PaNotSelected,
            StartValidationProcess,
            StartValidationProcessWithDebugger
        }

        protected virtual ServiceNamesEnum ServiceName { get; }
        protected virtual IComponentClusterizationCustomization ClusterizationCustomization { get; }
        /// <summary>
        /// Removes the fixed prefix from the enum name, so SOTICONNECTPAMQTT becomes "MQTT" in the
        /// title.
        /// </summary>
        protected virtual string FriendlyPaName => ServiceName.ToString().Replace("SOTICONNECTPA", "");

        /// <summary>
        /// Maps the index returned by Rows.Add to its adapter. It is cleared together with the grid
        /// rows so that the indexes stay matched; duplicate keys cannot occur because indexes
        /// restart after the clear.
        /// </summary>
        private readonly Dictionary<int, ProtocolAdapterInfo> rowIndexToPaInfo = [];



        /// <summary>
        /// Builds only the designer controls; subclass constructors then call FirstTimeInitialize
        /// to fill in the adapter-specific title.
        /// </summary>
        protected ConfigurePAClusterSelectPABase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Puts the subclass's FriendlyPaName into the title, styles the navigation buttons and
        /// colours the grid background.
        /// </summary>
        protected void FirstTimeInitialize()
        {
            labelTitle.Text = string.Format(Resources.ConfigurePABase_Title, FriendlyPaName);

            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);

            dgvProtocolAdaptersList.BackgroundColor = colorGridViewBackGround;
        }

        /// <summary>
        /// Starts a fresh adapter-list load on the given instance and sets the role captions that
        /// SetPaList will use.
        /// </summary>
        protected static void RefreshInstance(ConfigurePAClusterSelectPABase instance)
        {
            instance.BeginRequestPaList();

            PaRoleStandaloneTitle = Resources.Common_PaIsStandalone;
            PaRoleClustereTitle = Resources.Common_PaIsCluster;
        }



        #region private & helper methods

        #region operating with PA collection
        /// <summary>
        /// Empties the map and the grid, then disables Back, Next, Reload and the grid so that no
        /// second load or check starts until FinilizeBackgroundActivity re-enables them.
        /// </summary>
        private void BeginRequestPaList()
        {
            rowIndexToPaInfo.Clear();
            dgvProtocolAdaptersList.Rows.Clear();

            StartBackgroundActivity();

            // Not awaited, so the calling UI handler returns at once; the task reports back
            // through InvokeIfRequired.
            Task.Run(async () => await RequestPaListAsync());
        }

        private async Task RequestPaListAsync()
        {
            var listResult = await ClusterizationService.GetProtocolAdapterForClusterizationAsync(ClusterizationCustomization);
            // On failure the grid stays empty, the controls are re-enabled and the load error is
            // shown in red.
            if (!listResult.IsSuccess)
            {
                Log.Error("Can not get list of PAs: {ListResultErrorMessage}", listResult.ErrorMessage);

                ThreadSafeGUI.InvokeIfRequired(this, () =>
                {
                    FinilizeBackgroundActivity(InfoMessageIds.CanNotRequestPaList);
                });

                return;
            }

            // Grid rows may only be added on the UI thread, so the list is marshalled back before
            // SetPaList runs.
            ThreadSafeGUI.InvokeIfRequired(this, () =>
            {
                SetPaList(listResult.Result);
            });
        }

        /// <summary>
        /// Adds one unticked row per adapter, holding its name and its cluster or standalone
        /// caption, and records the row's index in the map. With an empty list the grid stays empty
        /// and the message is cleared, so a later Next shows PaNotSelected.
        /// </summary>
        private void SetPaList(IEnumerable<ProtocolAdapterInfo> list)
        {
            foreach (var pa in list)
            {
                var role = pa.IsCluster ? PaRoleClustereTitle : PaRoleStandaloneTitle;

                var row = dgvProtocolAdaptersList.Rows.Add(false, pa.Name, role);
                rowIndexToPaInfo.Add(row, pa);
            }

            FinilizeBackgroundActivity(InfoMessageIds.None);
        }
        #endregion

        #region check PA compatibility with cluster
        /// <summary>
        /// Disables the controls and shows the start message, which gets extra console instructions
        /// when the hidden debugger checkbox is ticked, then runs the check off the UI thread.
        /// </summary>
        private void BeginCheckPaCompatibilityWithCluster(ProtocolAdapterInfo selectedPaInfo)
        {
            StartBackgroundActivity();

            if (checkBoxPaRunWithDebugger.Checked)
            {
                SetInfoMessage(InfoMessageIds.StartValidationProcessWithDebugger);
            }
            else
            {
                SetInfoMessage(InfoMessageIds.StartValidationProcess);
            }

            Task.Run(async () => await CheckPaCompatibilityWithClusterAsync(selectedPaInfo));
        }

        private async Task CheckPaCompatibilityWithClusterAsync(ProtocolAdapterInfo selectedPaInfo)
        {
            var paConfig = InstallerConfigs.ServiceConfigs[ServiceName];

            // ConfigureAwait(false) lets the code after this await run on a pool thread, so each
            // later UI update goes through InvokeIfRequired.
            var validationDataResponse = await ClusterizationService.GetClusterValidationDataAsync(selectedPaInfo.Id).ConfigureAwait(false);
            if (!validationDataResponse.IsSuccess)
            {
                Log.Error("Can not get validation data: {ErrorMessage}", validationDataResponse.ErrorMessage);

                ThreadSafeGUI.InvokeIfRequired(this, () =>
                {
                    FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException, validationDataResponse.ErrorMessage);
                });

                return;
            }

            var paRunWithDebugger = checkBoxPaRunWithDebugger.Checked;

            // Runs synchronously on the worker thread. It uses the embedded resources and the
            // adapter's relative path, and returns a string payload that the subclass
            // deserializes.
            var compatibilityResult = ClusterizationService.CheckPaCompatibilityWithCluster(validationDataResponse.Result, InstallerConfigs.EmbeddedResources, paConfig.RelativePath, paRunWithDebugger);


            ThreadSafeGUI.InvokeIfRequired(this, () =>
            {
                ProcessPaCompatibilityCheckingResults(selectedPaInfo, compatibilityResult);
            });
        }

        /// <summary>
        /// Approves only when both the operation and the deserialized validation succeed. For
        /// example, IsSuccess true with IsValid false gives isApproved false:
        /// SkipClusterPaValidation is set to false, nothing is stored, and control falls through to
        /// the error message carrying ErrorInfo.
        /// </summary>
        private void ProcessPaCompatibilityCheckingResults(ProtocolAdapterInfo selectedPaInfo, ClusterizationOperationResult<string> compatibilityResult)
        {
            ProtocolAdapterValidationResult? validationResult = null;
            try
            {
                validationResult = DeserializeAndProcessCompatibilityResult(compatibilityResult);

                var isApproved = compatibilityResult.IsSuccess && validationResult.IsValid;
                // Written on every outcome that reaches this line, so a rejection clears an
                // earlier approval. An exception thrown before this line leaves the flag as it
                // was.
                InstallerConfigs.ServiceConfigs[ServiceName].SkipClusterPaValidation = isApproved;
                if (isApproved)
                {
                    InstallerConfigs.ServiceConfigs[ServiceName].ProtocolAdapterClusterId = selectedPaInfo.Id;
                    // Stores both the id and the whole adapter info for later steps, then clears
                    // the message before moving to the next screen.
                    InstallerConfigs.ServiceConfigs[ServiceName].ProtocolAdapterClusterTarget = selectedPaInfo;

                    FinilizeBackgroundActivity(InfoMessageIds.None);
                    Navigation.Next(this);

                    return;
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Exception while PA compatibility checking: {ExMessage}", ex.Message);
            }

            // Reached on rejection or after a caught exception. It logs the service error, or a
            // fixed resource text when that is null.
            Log.Error("PA compatibility check failed: {MqttRequestToMsFailed}", compatibilityResult?.ErrorMessage ?? Resources.Mqtt_RequestToMsFailed);
            FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException, validationResult?.ErrorInfo);
        }

        /// <summary>
        /// Hook for subclasses to turn the payload into a validation result and apply any side
        /// effects. The base version supplies nothing.
        /// </summary>
        protected virtual ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
        {
            return null;
        }
        #endregion
        #endregion



        #region event handlers
        private void BtnViewLog_Click(object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Takes the first ticked row; OnDataGridCellContentClick keeps at most one row ticked. If
        /// no row is ticked, or the ticked row has no mapped adapter, it shows PaNotSelected
        /// instead of starting a check.
        /// </summary>
        private void BtnNext_Click(object sender, EventArgs e)
        {
            int? selectedRowIndex = null;
            foreach (DataGridViewRow row in dgvProtocolAdaptersList.Rows)
            {
                // The cast holds because SetPaList adds every row with a bool in column 0.
                if ((bool)row.Cells[0].Value)
                {
                    selectedRowIndex = row.Index;
                    break;
                }
            }

            if (selectedRowIndex.HasValue && rowIndexToPaInfo.TryGetValue(selectedRowIndex.Value, out ProtocolAdapterInfo selectedPaInfo))
            {
                BeginCheckPaCompatibilityWithCluster(selectedPaInfo);

                return;
            }

            SetInfoMessage(InfoMessageIds.PaNotSelected);
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            // The application exits only when MaybeExit returns true.
            if (MaybeExit(this))
            {
                Application.Exit();
            }
        }

        private void BtnReload_Click(object sender, EventArgs e)
        {
            BeginRequestPaList();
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
        /// Shows the hidden debugger checkbox only when Ctrl alone is held, because Ctrl with Shift
        /// does not equal Keys.Control. The form and lblInfo both raise this event.
        /// </summary>
        private void Double_Click(object sender, EventArgs e)
        {
            if (ModifierKeys == Keys.Control)
            {
                checkBoxPaRunWithDebugger.Visible = true;
            }
        }
        #endregion



        #region centralized GUI control methods
        /// <summary>
        /// Cancel and View Log stay enabled while background work runs.
        /// </summary>
        private void StartBackgroundActivity()
        {
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            btnReload.Enabled = false;
            dgvProtocolAdaptersList.Enabled = false;
        }

        /// <summary>
        /// Every load or check path ends here, whether it succeeds or fails, to re-enable the
        /// controls and set the message.
        /// </summary>
        private void FinilizeBackgroundActivity(InfoMessageIds messageId, string customErrorMessage = null)
        {
            btnBack.Enabled = true;
            btnNext.Enabled = true;
            btnReload.Enabled = true;
            dgvProtocolAdaptersList.Enabled = true;

            SetInfoMessage(messageId, customErrorMessage);
        }

        /// <summary>
        /// Colour stays black unless the case sets the error colour, so both start messages stay
        /// black. customInfo is used only for CompatibilityValidationException, appended after ": "
        /// when it is non-empty.
        /// </summary>
        private void SetInfoMessage(InfoMessageIds mesgId, string customInfo = null)
        {
            string mesg = "";
            Color color = Color.Black;

            switch (mesgId)
            {
                case InfoMessageIds.None:
                    mesg = "";
                    color = Color.Black;
                    break;

                case InfoMessageIds.CanNotRequestPaList:
                    mesg = Resources.Mqtt_FailedToLoadPaList;
                    color = ColorError;
                    break;

                case InfoMessageIds.CompatibilityValidationException:
                    mesg = Resources.Mqtt_CompatibilityValidationException;
                    if (!string.IsNullOrEmpty(customInfo))
                    {
                        mesg += ": " + customInfo;
                    }
                    color = ColorError;
                    break;

                case InfoMessageIds.PaNotSelected:
                    mesg = Resources.Mqtt_PaNotSelected;
                    color = ColorError;
                    break;

                case InfoMessageIds.StartValidationProcess:
                    mesg = Resources.Mqtt_StartClusterizationValidation;
                    break;

                case InfoMessageIds.StartValidationProcessWithDebugger:
                    mesg = Resources.Mqtt_StartClusterizationValidation + "\n\nWhen the console window appears, attach the debugger to the running PA, and then press Enter in the console window to begin debugging";
                    break;
            }

            lblInfo.Text = mesg;
            lblInfo.ForeColor = color;
        }

        /// <summary>
        /// Makes the ticks act like radio buttons: a content click in any cell of a data row
        /// unticks all rows and ticks that one.
        /// </summary>
        private void OnDataGridCellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Header clicks carry no row.
            if (e.RowIndex < 0)
            {
                return;
            }

            // Clear any existing selection first
            foreach (DataGridViewRow row in dgvProtocolAdaptersList.Rows)
            {
                row.Cells[0].Value = false;
            }

            // Set the clicked row as selected
            dgvProtocolAdaptersList.Rows[e.RowIndex].Cells[0].Value = true;

            // Clears any earlier message, such as PaNotSelected, once a row is chosen.
            SetInfoMessage(InfoMessageIds.None);
        }
        #endregion

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.Label lblConfigure;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.DataGridView dgvProtocolAdaptersList;
        /// <summary>
        /// Column order matches the Rows.Add arguments in SetPaList: column 0 holds the checkbox
        /// read through Cells[0], then the name, then the role.
        /// </summary>
        private System.Windows.Forms.DataGridViewCheckBoxColumn Selected;
        private System.Windows.Forms.DataGridViewTextBoxColumn Column2;
        private System.Windows.Forms.DataGridViewTextBoxColumn Type;
        private System.Windows.Forms.Button btnReload;
        private System.Windows.Forms.Label lblInfo;
        private System.Windows.Forms.CheckBox checkBoxPaRunWithDebugger;
        private System.Windows.Forms.Label labelTitle;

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAClusterSelectPABase));
            DataGridViewCellStyle dataGridViewCellStyle = new DataGridViewCellStyle();
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblConfigure = new System.Windows.Forms.Label();
            this.dgvProtocolAdaptersList = new System.Windows.Forms.DataGridView();
            this.Selected = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Column2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Type = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnReload = new System.Windows.Forms.Button();
            this.lblInfo = new System.Windows.Forms.Label();
            this.checkBoxPaRunWithDebugger = new System.Windows.Forms.CheckBox();
            this.labelTitle = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.dgvProtocolAdaptersList)).BeginInit();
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
            // lblConfigure
            // 
            this.lblConfigure.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            resources.ApplyResources(this.lblConfigure, "lblConfigure");
            this.lblConfigure.Name = "lblConfigure";
            // 
            // dgvProtocolAdaptersList
            // 
            this.dgvProtocolAdaptersList.AllowUserToAddRows = false;
            this.dgvProtocolAdaptersList.AllowUserToDeleteRows = false;
            this.dgvProtocolAdaptersList.AllowUserToResizeColumns = false;
            this.dgvProtocolAdaptersList.AllowUserToResizeRows = false;
            dataGridViewCellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle.WrapMode = DataGridViewTriState.True;
            this.dgvProtocolAdaptersList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
            this.dgvProtocolAdaptersList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvProtocolAdaptersList.Columns.AddRange(new DataGridViewColumn[] {
            this.Selected,
            this.Column2,
            this.Type});
            this.dgvProtocolAdaptersList.EnableHeadersVisualStyles = false;
            resources.ApplyResources(this.dgvProtocolAdaptersList, "dgvProtocolAdaptersList");
            this.dgvProtocolAdaptersList.MultiSelect = false;
            this.dgvProtocolAdaptersList.Name = "dgvProtocolAdaptersList";
            this.dgvProtocolAdaptersList.RowHeadersVisible = false;
            this.dgvProtocolAdaptersList.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvProtocolAdaptersList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgvProtocolAdaptersList.CellContentClick += new DataGridViewCellEventHandler(this.OnDataGridCellContentClick);
            // 
            // Selected
            // 
            resources.ApplyResources(this.Selected, "Selected");
            this.Selected.Name = "Selected";
            // 
            // Column2
            // 
            this.Column2.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            resources.ApplyResources(this.Column2, "Column2");
            this.Column2.Name = "Column2";
            this.Column2.ReadOnly = true;
            this.Column2.Resizable = DataGridViewTriState.False;
            // 
            // Type
            // 
            resources.ApplyResources(this.Type, "Type");
            this.Type.Name = "Type";
            this.Type.ReadOnly = true;
            this.Type.Resizable = DataGridViewTriState.False;
            // 
            // btnReload
            // 
            this.btnReload.BackColor = System.Drawing.Color.LightSeaGreen;
            resources.ApplyResources(this.btnReload, "btnReload");
            this.btnReload.FlatAppearance.BorderSize = 0;
            this.btnReload.ForeColor = System.Drawing.Color.White;
            this.btnReload.Name = "btnReload";
            this.btnReload.UseVisualStyleBackColor = false;
            this.btnReload.Click += new System.EventHandler(this.BtnReload_Click);
            // 
            // lblInfo
            // 
            resources.ApplyResources(this.lblInfo, "lblInfo");
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.DoubleClick += new System.EventHandler(this.Double_Click);
            // 
            // checkBoxPaRunWithDebugger
            // 
            resources.ApplyResources(this.checkBoxPaRunWithDebugger, "checkBoxPaRunWithDebugger");
            this.checkBoxPaRunWithDebugger.Name = "checkBoxPaRunWithDebugger";
            this.checkBoxPaRunWithDebugger.UseVisualStyleBackColor = true;
            // 
            // labelTitle
            // 
            resources.ApplyResources(this.labelTitle, "labelTitle");
            this.labelTitle.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.labelTitle.Name = "labelTitle";
            // 
            // ConfigurePAClusterSelectPABase
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            this.Controls.Add(this.labelTitle);
            this.Controls.Add(this.checkBoxPaRunWithDebugger);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.btnReload);
            this.Controls.Add(this.dgvProtocolAdaptersList);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblConfigure);
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.Name = "ConfigurePAClusterSelectPABase";
            this.DoubleClick += new System.EventHandler(this.Double_Click);
            this.MouseDown += new MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new MouseEventHandler(this.OnMouseUp);
            ((System.ComponentModel.ISupportInitialize)(this.dgvProtocolAdaptersList)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
