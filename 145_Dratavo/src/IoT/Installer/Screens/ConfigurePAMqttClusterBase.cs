/*
 * Shared wizard screen where the user picks one protocol adapter to join an MQTT-family cluster,
 * with the choice checked before moving on. Subclasses provide ServiceName and
 * ClusterizationCustomization. The adapter list is fetched on a background task, then passed to
 * the UI thread to fill the grid while a row-index-to-id map is recorded. Next looks up the
 * checked row's adapter id, fetches validation data off the UI thread and runs the compatibility
 * check, then hands the result back to the UI thread, where the subclass parses it. While each
 * background step runs, navigation and the grid are disabled, and a status label reports progress
 * or errors.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using log4net;
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using Dratavo.IoT.Installer.Properties;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class ConfigurePAMqttClusterBase : BaseInstallForm
    {
        protected static readonly ILog Log = LogManager.GetLogger("Installer");
        /// <summary>
        /// Role texts for the grid's type column, loaded from resources in RefreshInstance and read
        /// by SetPaList for each added row.
        /// </summary>
        static string PaRoleStandaloneTitle;
        static string PaRoleClustereTitle;

        /// <summary>
        /// Maps a grid row index to the adapter id shown in that row; it is cleared together with
        /// the grid rows so indices stay aligned with the rows SetPaList adds.
        /// </summary>
        private Dictionary<Int32, Int32> rowIndexToPaId = new Dictionary<Int32, Int32>();


        protected ConfigurePAMqttClusterBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Subclass constructors call this to apply the button styles and the grid background,
        /// which the base constructor does not set.
        /// </summary>
        protected void FirstTimeInitialize()
        {
            StyleButton(btnBack, ButtonTypeEnum.BACK);
            StyleButton(btnCancel, ButtonTypeEnum.CANCEL);
            StyleButton(btnNext, ButtonTypeEnum.NEXT);
            dgvProtocolAdaptersList.BackgroundColor = colorGridViewBackGround;
        }

        /// <summary>
        /// Starts the first adapter list load for a newly created screen and loads the role titles
        /// from resources.
        /// </summary>
        protected static void RefreshInstance(ConfigurePAMqttClusterBase instance)
        {
            instance.BeginRequestPaList();
            PaRoleStandaloneTitle = Resources.Common_PaIsStandalone;
            PaRoleClustereTitle = Resources.Common_PaIsCluster;
        }

        /// <summary>
        /// Clearing the map and the rows first makes a reload start from an empty grid; the request
        /// runs on a thread-pool task, and controls stay disabled until FinilizeBackgroundActivity
        /// re-enables them.
        /// </summary>
        private void BeginRequestPaList()
        {
            rowIndexToPaId.Clear();
            dgvProtocolAdaptersList.Rows.Clear();

            StartBackgroundActivity();
            Task.Run(async () =>
            {
                await RequestPaListAsync();
            });
        }

        private async Task RequestPaListAsync()
        {
            // Runs on the background task and passes the subclass's customization to the service.
            var listResult = await ClusterizationService.GetProtocolAdapterForClusterizationAsync(ClusterizationCustomization);

            // On failure the error is logged and the UI is unlocked with a load-failure message;
            // no rows are added.
            if (!listResult.IsSuccess)
            {
                Log.Error($"Can not get list of PAs: {listResult.ErrorMessage}");
                ThreadSafeGUI.InvokeIfRequired(this, () =>
                {
                    FinilizeBackgroundActivity(InfoMessageIds.CanNotRequestPaList);
                });
                return;
            }

            // WinForms controls may only be changed on their UI thread, so the grid fill goes
            // through InvokeIfRequired.
            ThreadSafeGUI.InvokeIfRequired(this, () =>
            {
                SetPaList(listResult.Result);
            });
        }

        /// <summary>
        /// Each adapter becomes an unchecked row with its name and a role label; Rows.Add returns
        /// the new row's index, which keys the id map. For example, a second adapter with id 7
        /// added to an empty grid lands at index 1, so the map gains 1 → 7.
        /// </summary>
        private void SetPaList(IEnumerable<ProtocolAdapterInfo> list)
        {
            foreach (var paInfo in list)
            {
                String type = paInfo.IsCluster ? PaRoleClustereTitle : PaRoleStandaloneTitle;
                var rowIndex = dgvProtocolAdaptersList.Rows.Add(false, paInfo.Name, type);
                rowIndexToPaId.Add(rowIndex, paInfo.Id);
            }

            FinilizeBackgroundActivity(InfoMessageIds.None);
        }

        /// <summary>
        /// Shows the validation-in-progress message while controls are disabled; the check itself
        /// continues on a thread-pool task.
        /// </summary>
        private void BeginCheckPaCompatibilityWithCluster(Int32 selectedPaId)
        {
            StartBackgroundActivity();
            SetInfoMessage(InfoMessageIds.StartValidationProcess);
            Task.Run(async () =>
            {
                await CheckPaCompatibilityWithClusterAsync(selectedPaId);
            });
        }

        private async Task CheckPaCompatibilityWithClusterAsync(Int32 selectedPaId)
        {
            // The subclass's service config is read up front because its RelativePath is passed to
            // the compatibility check.
            var mqttConfig = InstallerConfigs.ServiceConfigs[ServiceName];
            // ConfigureAwait(false) lets the rest run without returning to the UI context, which
            // is why the later UI work goes through InvokeIfRequired.
            var validationDataResponse = await ClusterizationService.GetClusterValidationDataAsync(selectedPaId).ConfigureAwait(false);

            // A failed fetch ends the step with the service's error text appended to the
            // validation error message.
            if (!validationDataResponse.IsSuccess)
            {
                Log.Error($"Can not get validation data: {validationDataResponse.ErrorMessage}");
                ThreadSafeGUI.InvokeIfRequired(this, () =>
                {
                    FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException, validationDataResponse.ErrorMessage);
                });

                return;
            }

            // The check is synchronous and still runs on the background thread, using the fetched
            // data plus the installer's embedded resources.
            var compatibilityResult = ClusterizationService.CheckPaCompatibilityWithCluster(validationDataResponse.Result, 
            InstallerConfigs.EmbeddedResources, mqttConfig.RelativePath);

            ThreadSafeGUI.InvokeIfRequired(this, () =>
            {
                ProcessPaCompatibilityCheckingResults(selectedPaId, compatibilityResult);
            });
        }

        /// <summary>
        /// Runs on the UI thread. Only a successful operation with a valid parsed result records
        /// the adapter id, unlocks the UI and advances the wizard; every other outcome, including
        /// an exception while parsing, falls through to the error path below.
        /// </summary>
        private void ProcessPaCompatibilityCheckingResults(Int32 selectedPaId, ClusterizationOperationResult<String> compatibilityResult)
        {
            ProtocolAdapterValidationResult compatibilityResponse = null;
            try
            {
                compatibilityResponse = DeserializeAndProcessCompatibilityResult(compatibilityResult);

                // Stored as SkipClusterPaValidation, so a check that completes without throwing
                // but fails sets it back to false for this service.
                var skipValidation = compatibilityResult.IsSuccess && compatibilityResponse.IsValid;
                InstallerConfigs.ServiceConfigs[ServiceName].SkipClusterPaValidation = skipValidation;

                if (skipValidation)
                {
                    InstallerConfigs.ServiceConfigs[ServiceName].ProtocolAdapterClusterId = selectedPaId;
                    FinilizeBackgroundActivity(InfoMessageIds.None);
                    Navigation.Next(this);
                    return;
                }
            }
            catch (Exception exc)
            {
                Log.Error($"Exception while PA compatibility checking: {exc.Message}", exc);
            }

            // The logged reason falls back to a generic resource text when there is no result or
            // no error message; the label shows the parsed ErrorInfo when parsing produced one.
            Log.Error($"PA compatibility check failed: {compatibilityResult?.ErrorMessage ?? Resources.Mqtt_RequestToMsFailed}");
            FinilizeBackgroundActivity(InfoMessageIds.CompatibilityValidationException, compatibilityResponse?.ErrorInfo);
        }

        /// <summary>
        /// Subclasses override this to parse the result; with the null default, a successful
        /// operation throws when IsValid is read and an unsuccessful one skips it, so both end on
        /// the error path.
        /// </summary>
        protected virtual ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
        {
            return null;
        }

        #region Actions

        private void BtnViewLog_Click(Object sender, EventArgs e)
        {
            ViewLog();
        }

        private void BtnBack_Click(Object sender, EventArgs e)
        {
            Navigation.Back(this);
        }

        /// <summary>
        /// Takes the first checked row. If no row is checked, or its index is not in the map, the
        /// user is told to select an adapter instead.
        /// </summary>
        private void BtnNext_Click(Object sender, EventArgs e)
        {
            Int32? selectedPaRowIndex = null;

            foreach (DataGridViewRow row in dgvProtocolAdaptersList.Rows)
            {
                if ((Boolean)row.Cells[0].Value)
                {
                    selectedPaRowIndex = row.Index;
                    break;
                }
            }

            if (selectedPaRowIndex.HasValue && rowIndexToPaId.TryGetValue(selectedPaRowIndex.Value, out var selectedPaId))
            {
                BeginCheckPaCompatibilityWithCluster(selectedPaId);
                return;
            }

            SetInfoMessage(InfoMessageIds.PaNotSelected);
        }

        private void BtnCancel_Click(Object sender, EventArgs e)
        {
            // Only a true result from MaybeExit ends the application.
            if (BaseInstallForm.MaybeExit(this))
            {
                Application.Exit();
            }
        }

        private void BtnReload_Click(Object sender, EventArgs e)
        {
            BeginRequestPaList();
        }

        /// <summary>
        /// The mouse handlers forward to BaseInstallForm's drag helpers.
        /// </summary>
        private void OnMouseDown(Object sender, MouseEventArgs e)
        {
            BaseInstallForm.MouseDownDrag(sender, e);
        }
        private void OnMouseMove(Object sender, MouseEventArgs e)
        {
            BaseInstallForm.MouseMoveDrag(sender, e);
        }
        private void OnMouseUp(Object sender, MouseEventArgs e)
        {
            BaseInstallForm.MouseUpDrag(sender, e);
        }

        /// <summary>
        /// Disables the controls that could start another request or navigate while a task runs;
        /// Cancel and View Log stay enabled.
        /// </summary>
        private void StartBackgroundActivity()
        {
            btnBack.Enabled = false;
            btnNext.Enabled = false;
            btnReload.Enabled = false;
            dgvProtocolAdaptersList.Enabled = false;
        }

        /// <summary>
        /// Re-enables what StartBackgroundActivity locked and sets the status label; each
        /// background path above ends here on the UI thread.
        /// </summary>
        private void FinilizeBackgroundActivity(InfoMessageIds messageId, String customErrorMessage = null)
        {
            btnBack.Enabled = true;
            btnNext.Enabled = true;
            btnReload.Enabled = true;
            dgvProtocolAdaptersList.Enabled = true;

            SetInfoMessage(messageId, customErrorMessage);
        }

        private enum InfoMessageIds
        {
            None,
            CanNotRequestPaList,
            CompatibilityValidationException,
            PaNotSelected,
            StartValidationProcess,
        }

        /// <summary>
        /// Error cases use ColorError and the others black. customInfo is used only for
        /// CompatibilityValidationException: for example, the text "timeout" yields the resource
        /// message followed by ": timeout", while null or empty adds nothing.
        /// </summary>
        private void SetInfoMessage(InfoMessageIds mesgId, String customInfo = null)
        {
            String msg = "";
            Color color = Color.Black;

            switch (mesgId)
            {
                case InfoMessageIds.None:
                    msg = "";
                    color = Color.Black;
                    break;
                case InfoMessageIds.CanNotRequestPaList:
                    msg = Resources.Mqtt_FailedToLoadPaList;
                    color = ColorError;
                    break;
                case InfoMessageIds.CompatibilityValidationException:
                    msg = Resources.Mqtt_CompatibilityValidationException;
                    if (!String.IsNullOrEmpty(customInfo))
                    {
                        msg += $": {customInfo}";
                    }
                    color = ColorError;
                    break;
                case InfoMessageIds.PaNotSelected:
                    msg = Resources.Mqtt_PaNotSelected;
                    color = ColorError;
                    break;
                case InfoMessageIds.StartValidationProcess:
                    msg = Resources.Mqtt_StartClusterizationValidation;
                    color = Color.Black;
                    break;
            }

            lblInfo.Text = msg;
            lblInfo.ForeColor = color;
        }

        /// <summary>
        /// Acts like a radio button: a click on any cell's content, not only the check box,
        /// unchecks every row, checks the current row and clears the status message.
        /// </summary>
        private void OnDataGridCellContentClick(Object sender, DataGridViewCellEventArgs e)
        {
            foreach (DataGridViewRow row in dgvProtocolAdaptersList.Rows)
            {
                row.Cells[0].Value = false;
            }

            dgvProtocolAdaptersList.CurrentRow.Cells[0].Value = true;
            SetInfoMessage(InfoMessageIds.None);
        }

        #endregion  // Actions

        /// <summary>
        /// The defaults are the enum's default value and null; the concrete screens override both.
        /// </summary>
        protected virtual ServiceNamesEnum ServiceName { get; }
        protected virtual IComponentClusterizationCustomization ClusterizationCustomization { get; }


        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(Boolean disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
