/*
 * Drives a wizard page that lists the protocol adapters offered for clustering, lets the user pick
 * one, and checks the local adapter configuration against it before moving on. Loading the list
 * and validating both run on a background task. StartBackgroundActivity first locks the controls,
 * the task calls ClusterizationService, and each result is sent back to the UI thread through
 * ThreadSafeGUI.InvokeIfRequired, where FinilizeBackgroundActivity unlocks the controls and sets
 * the info label. rowIndexToPaInfo ties grid rows to adapters and is rebuilt on every reload. On a
 * valid result the chosen adapter is written into InstallerConfigs and Navigation.Next is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  Base class for managing the Protocol Adapter cluster selection and validation.
	/// </summary>
	public class ConfigurePAClusterSelectPABase : BaseInstallForm
	{
		protected readonly static ILogger Log = Serilog.Log.ForContext<ConfigurePAClusterSelectPABase>();

		/// <summary>
		/// Static, so every derived page shares them; RefreshInstance assigns them only after the
		/// list request has started, and SetPaList reads them once the result is back on the UI
		/// thread.
		/// </summary>
		private static String PaRoleStandaloneTitle;
		private static String PaRoleClustereTitle;

		// Provides access to pa info by row index.
		private Dictionary<int, ProtocolAdapterInfo> rowIndexToPaInfo = new Dictionary<int, ProtocolAdapterInfo>();

		/// <summary>
		/// Each value picks the text and colour that SetInfoMessage shows; None clears the label.
		/// </summary>
		private enum InfoMessageIds
		{
			None = 0,
			CanNotRequestPaList,
			CompatibilityValidationException,
			PaNotSelected,
			StartValidationProcess,
			StartValidationProcessWithDebugger,
		}

		/// <summary>
		/// Key into InstallerConfigs.ServiceConfigs and the source of FriendlyPaName; without an
		/// override it has no setter and yields the enum default.
		/// </summary>
		protected virtual ServiceNamesEnum ServiceName { get; }

		/// <summary>
		/// Passed to GetProtocolAdapterForClusterizationAsync; null unless a derived class
		/// overrides it.
		/// </summary>
		protected virtual IComponentClusterizationCustomization ClusterizationCustomization => null;

		/// <summary>
		///  Protocol Adapter name including the tenant for tenant-specific Protocol Adapters.
		///  The name returned may be appended to text in the Resources class.
		/// </summary>
		protected virtual String FriendlyPaName => ServiceName.ToString().Replace("SOTICONNECTPA", "");

		/// <summary>
		/// Protected constructor called by the constructor of a derived class.
		/// </summary>
		protected ConfigurePAClusterSelectPABase()
		{
			InitializeComponent();
		}

		protected void FirstTimeInitialize()
		{
			// FriendlyPaName strips "SOTICONNECTPA" from the service name, so SOTICONNECTPAMQTT
			// gives "MQTT" in the title.
			labelTitle.Text = string.Format(Resources.ConfigurePABase_Title, FriendlyPaName);

			StyleButton(btnBack, ButtonTypeEnum.BACK);
			StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
			StyleButton(btnNext, ButtonTypeEnum.NEXT);

			dgvProtocolAdaptersList.BackgroundColor = colorGridViewBackGround;
		}
		/// <summary>
		/// Static entry point that derived singletons call with their instance to reload the grid
		/// and set the role titles.
		/// </summary>
		protected static void RefreshInstance(ConfigurePAClusterSelectPABase instance)
		{
			instance.BeginRequestPaList();

			PaRoleStandaloneTitle = Resources.Common_PaIsStandalone;
			PaRoleClustereTitle = Resources.Common_PaIsCluster;
		}

		private void BeginRequestPaList()
		{
			// Clear the List and Reqest Protocol Adapter List.
			rowIndexToPaInfo.Clear();
			// Rows and map are cleared together so new row indices restart at 0 and match the map
			// keys; SetPaList uses Dictionary.Add, which would throw on a leftover key.
			dgvProtocolAdaptersList.Rows.Clear();
			StartBackgroundActivity();

			// The task is discarded; all UI updates come back through the InvokeIfRequired
			// callbacks in RequestPaListAsync.
			_ = Task.Run(async () => await RequestPaListAsync());
		}

		private async Task RequestPaListAsync()
		{
			var listResult = await ClusterizationService.Value.GetProtocolAdapterForClusterizationAsync(
															ClusterizationCustomization);
			// On failure the grid stays empty, the controls are unlocked and the load error is
			// shown, so the user can press Reload.
			if (!listResult.IsSuccess)
			{
				Log.Error("Can not get list of PAs: {ListResultErrorMessage}", listResult.ErrorMessage);

				ThreadSafeGUI.InvokeIfRequired(this, () =>
					FinilizeBackgroundActivity(InfoMessageIds.CanNotRequestPaList));

				return;
			}

			// The grid may only be touched on the UI thread, so filling it is marshalled there.
			ThreadSafeGUI.InvokeIfRequired(this, () => SetPaList(listResult.Result));
		}

		private void SetPaList(IEnumerable<ProtocolAdapterInfo> list)
		{
			foreach (var listItem in list)
			{
				var itemType = listItem.IsCluster ? PaRoleClustereTitle : PaRoleStandaloneTitle;
				// Rows.Add returns the new row's index; cells go in column order: unchecked box,
				// adapter name, role title. Three adapters give rows 0, 1, 2, each mapped to its
				// info.
				var rowIdx = dgvProtocolAdaptersList.Rows.Add(false, listItem.Name, itemType);

				rowIndexToPaInfo.Add(rowIdx, listItem);
			}

			// With an empty list the grid stays empty and the label is cleared.
			FinilizeBackgroundActivity(InfoMessageIds.None);
		}

		private void BeginCheckPaCompatibilityWithCluster(ProtocolAdapterInfo selectedPaInfo)
		{
			StartBackgroundActivity();

			// The checkbox is hidden until the user Ctrl+double-clicks, so normally the plain
			// message is shown.
			if (checkBoxPaRunWithDebugger.Checked)
			{
				SetInfoMessage(InfoMessageIds.StartValidationProcessWithDebugger);
			}
			else
			{
				SetInfoMessage(InfoMessageIds.StartValidationProcess);
			}

			// Check current config with other cluster nodes, with existing infomation.
			_ = Task.Run(async () => await CheckPaCompatibilityWithClusterAsync(selectedPaInfo));
		}

		private async Task CheckPaCompatibilityWithClusterAsync(ProtocolAdapterInfo selectedPaInfo)
		{
			// Read before the network call; its RelativePath is needed for the local check below.
			var paConfig = InstallerConfigs.ServiceConfigs[this.ServiceName];

			// Ask MS for validation data for target cluster.
			var validationDataResponse =
				await ClusterizationService.Value.GetClusterValidationDataAsync(selectedPaInfo.Id)
											.ConfigureAwait(false);
			// The service's error text is shown after the fixed message in the info label.
			if (!validationDataResponse.IsSuccess)
			{
				Log.Error("Can not get validation data: {ErrorMessage}", validationDataResponse.ErrorMessage);
				ThreadSafeGUI.InvokeIfRequired(this, () =>
					FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException,
												validationDataResponse.ErrorMessage));

				return;
			}

			// Check current config for compatibility with cluster context from validation data.
			var isPaRunWithDebugger = checkBoxPaRunWithDebugger.Checked;
			// The check runs locally against the embedded resources and the adapter's relative
			// path; its result is then handled on the UI thread.
			var compatibilityResult = ClusterizationService.Value.CheckPaCompatibilityWithCluster(
												validationDataResponse.Result,
												InstallerConfigs.EmbeddedResources,
												paConfig.RelativePath,
												isPaRunWithDebugger);
			ThreadSafeGUI.InvokeIfRequired(this, () =>
				ProcessPaCompatibilityCheckingResults(selectedPaInfo, compatibilityResult));
		}

		private void ProcessPaCompatibilityCheckingResults(ProtocolAdapterInfo selectedPaInfo,
													ClusterizationOperationResult<string> compatibilityResult)
		{
			// Declared outside the try so the failure path can still show ErrorInfo when
			// deserialization succeeded.
			ProtocolAdapterValidationResult commonResult = null;

			try
			{
				// deserialize for common part first
				commonResult = DeserializeAndProcessCompatibilityResult(compatibilityResult);

				// the result must be valid & success
				bool valid = compatibilityResult.IsSuccess && commonResult.IsValid;

				// set skip flag to validation result
				InstallerConfigs.ServiceConfigs[ServiceName].SkipClusterPaValidation = valid;

				// SkipClusterPaValidation was just set to this same flag, so a failed check leaves
				// it false; only a valid result stores the target and advances the wizard.
				if (valid)
				{
					InstallerConfigs.ServiceConfigs[ServiceName].ProtocolAdapterClusterId = selectedPaInfo.Id;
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

			// result is not valid
			Log.Error("PA compatibility check failed: {MqttRequestToMsFailed}",
								compatibilityResult?.ErrorMessage ?? Resources.Mqtt_RequestToMsFailed);
			// Reached when the result is invalid or anything above threw; commonResult may be
			// null, and then no detail is added.
			FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException, commonResult?.ErrorInfo);
		}

		/// <summary>
		/// The base returns null, so without an override reading IsValid throws, the catch logs it
		/// and the page always reports failure.
		/// </summary>
		protected virtual ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(
												ClusterizationOperationResult<string> compatibilityResult)
		{
			return null;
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
			// The first checked row is taken; OnDataGridCellContentClick keeps at most one row
			// checked.
			int? selectedRowIndex = null;

			// Get selected pa.
			foreach (DataGridViewRow row in dgvProtocolAdaptersList.Rows)
			{
				// Every row starts with false in this cell from SetPaList, so the cast has a bool
				// to read.
				if ((bool)row.Cells[0].Value)
				{
					selectedRowIndex = row.Index;
					break;
				}
			}

			// No checked row, or a row with no mapped adapter, only shows the not-selected
			// message.
			if (selectedRowIndex != null &&
				rowIndexToPaInfo.TryGetValue(selectedRowIndex.Value, out ProtocolAdapterInfo selectedPaInfo))
			{
				BeginCheckPaCompatibilityWithCluster(selectedPaInfo);
			}
			else
			{
				SetInfoMessage(InfoMessageIds.PaNotSelected);
			}
		}

		private void BtnCancel_Click(object sender, EventArgs e)
		{
			// The application exits only when MaybeExit returns true.
			if (MaybeExit(this))
				Application.Exit();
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

		// Double_Click is bound to the form and to the info label
		private void Double_Click(object sender, EventArgs e)
		{
			// Showing the checkbox is one-way; nothing here hides it again.
			if (Control.ModifierKeys == Keys.Control)
			{
				checkBoxPaRunWithDebugger.Visible = true; // Checks whether control key is pressed during double-click
			}
		}

		// GUI helpers and events

		private void StartBackgroundActivity()
		{
			// Back, Next and Reload are locked so no second request or navigation can start while
			// a task runs; Cancel stays usable.
			btnBack.Enabled = false;
			btnNext.Enabled = false;
			btnReload.Enabled = false;

			dgvProtocolAdaptersList.Enabled = false;
		}

		private void FinilizeBackgroundActivity(InfoMessageIds messageId, string customErrorMessage = null)
		{
			btnBack.Enabled = true;
			btnNext.Enabled = true;
			btnReload.Enabled = true;

			dgvProtocolAdaptersList.Enabled = true;

			SetInfoMessage(messageId, customErrorMessage);
		}

		private void SetInfoMessage(InfoMessageIds mesgId, string customInfo = null)
		{
			var msg = "";
			var clr = Color.Black;
			// For example, CompatibilityValidationException with customInfo "timeout" gives the
			// resource text plus ": timeout" in ColorError; null or empty customInfo adds nothing.
			switch (mesgId)
			{
				case InfoMessageIds.None:
					msg = "";
					clr = Color.Black;
					break;
				case InfoMessageIds.CanNotRequestPaList:
					msg = Resources.Mqtt_FailedToLoadPaList;
					clr = ColorError;
					break;
				case InfoMessageIds.CompatibilityValidationException:
					msg = Resources.Mqtt_CompatibilityValidationException;
					if (!string.IsNullOrEmpty(customInfo))
						msg += ": " + customInfo;
					clr = ColorError;
					break;
				case InfoMessageIds.PaNotSelected:
					msg = Resources.Mqtt_PaNotSelected;
					clr = ColorError;
					break;
				case InfoMessageIds.StartValidationProcess:
					msg = Resources.Mqtt_StartClusterizationValidation;
					clr = Color.Black;
					break;
				case InfoMessageIds.StartValidationProcessWithDebugger:
					// The debugger variant adds attach instructions for the console window the
					// check opens.
					msg = Resources.Mqtt_StartClusterizationValidation + "\n\nWhen the console window appears, attach the debugger to the running PA, and then press Enter in the console window to begin debugging";
					clr = Color.Black;
					break;
			}

			lblInfo.Text = msg;
			lblInfo.ForeColor = clr;
		}

		/// <summary>
		/// Fires for content clicks in any column of a data row. It makes the checkbox column act
		/// like a radio group by unchecking every row and then checking the clicked one.
		/// </summary>
		private void OnDataGridCellContentClick(object sender, DataGridViewCellEventArgs e)
		{
			// Header clicks carry no row.
			if (e.RowIndex < 0)
				return;

			// Manually handle radio button behavior.
			// Reset all value to false.
			foreach (var row in dgvProtocolAdaptersList.Rows)
				(row as DataGridViewRow)!.Cells[0].Value = false;

			// Make current value to be true.
			dgvProtocolAdaptersList.Rows[e.RowIndex].Cells[0].Value = true;
			// A new selection clears any earlier error such as PaNotSelected.
			SetInfoMessage(InfoMessageIds.None);
		}


		#region Windows Form Designer generated code

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePAClusterSelectPABase));
			System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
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
			dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
			dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
			dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Control;
			dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
			this.dgvProtocolAdaptersList.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
			this.dgvProtocolAdaptersList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
			this.dgvProtocolAdaptersList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Selected,
            this.Column2,
            this.Type});
			this.dgvProtocolAdaptersList.EnableHeadersVisualStyles = false;
			resources.ApplyResources(this.dgvProtocolAdaptersList, "dgvProtocolAdaptersList");
			this.dgvProtocolAdaptersList.MultiSelect = false;
			this.dgvProtocolAdaptersList.Name = "dgvProtocolAdaptersList";
			this.dgvProtocolAdaptersList.RowHeadersVisible = false;
			this.dgvProtocolAdaptersList.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
			this.dgvProtocolAdaptersList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
			this.dgvProtocolAdaptersList.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.OnDataGridCellContentClick);
			// 
			// Selected
			// 
			resources.ApplyResources(this.Selected, "Selected");
			this.Selected.Name = "Selected";
			// 
			// Column2
			// 
			this.Column2.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
			resources.ApplyResources(this.Column2, "Column2");
			this.Column2.Name = "Column2";
			this.Column2.ReadOnly = true;
			this.Column2.Resizable = System.Windows.Forms.DataGridViewTriState.True;
			// 
			// Type
			// 
			resources.ApplyResources(this.Type, "Type");
			this.Type.Name = "Type";
			this.Type.ReadOnly = true;
			this.Type.Resizable = System.Windows.Forms.DataGridViewTriState.True;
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
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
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
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MaximizeBox = false;
			this.Name = "ConfigurePAClusterSelectPABase";
			this.DoubleClick += new System.EventHandler(this.Double_Click);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
			((System.ComponentModel.ISupportInitialize)(this.dgvProtocolAdaptersList)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label lblConfigure;
		private System.Windows.Forms.Button btnNext;
		private System.Windows.Forms.Button btnBack;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnViewLog;
		/// <summary>
		/// Columns are Selected (checkbox), Column2 (name) and Type (role), matching the value
		/// order passed to Rows.Add in SetPaList.
		/// </summary>
		private DataGridView dgvProtocolAdaptersList;
		private DataGridViewCheckBoxColumn Selected;
		private DataGridViewTextBoxColumn Column2;
		private DataGridViewTextBoxColumn Type;
		private Button btnReload;
		private System.Windows.Forms.Label lblInfo;
		private CheckBox checkBoxPaRunWithDebugger;
		private System.Windows.Forms.Label labelTitle;
	}
}
