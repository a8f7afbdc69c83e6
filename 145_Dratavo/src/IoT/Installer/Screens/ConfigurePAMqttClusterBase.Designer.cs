using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class ConfigurePAMqttClusterBase : BaseInstallForm
    {
        private IContainer components;
        private Label lblConfigure;

        private Button btnNext;
        private Button btnBack;
        private Button btnCancel;
        private Button btnViewLog;
        private DataGridView dgvProtocolAdaptersList;
        private DataGridViewCheckBoxColumn Selected;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Type;
        private Button btnReload;
        private Label lblInfo;

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAMqttClusterBase));
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();

            btnViewLog = new Button();
            btnCancel = new Button();
            btnBack = new Button();
            btnNext = new Button();
            lblConfigure = new Label();
            dgvProtocolAdaptersList = new DataGridView();
            Selected = new DataGridViewCheckBoxColumn();
            Column2 = new DataGridViewTextBoxColumn();
            Type = new DataGridViewTextBoxColumn();
            btnReload = new Button();
            lblInfo = new Label();

            ((ISupportInitialize)(dgvProtocolAdaptersList)).BeginInit();
            SuspendLayout();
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
            btnViewLog.Click += new EventHandler(BtnViewLog_Click);
            // 
            // btnCancel
            // 
            btnCancel.BackColor = Color.White;
            btnCancel.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnCancel, "btnCancel");
            btnCancel.ForeColor = SystemColors.ControlDarkDark;
            btnCancel.Name = "btnCancel";
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += new EventHandler(BtnCancel_Click);
            // 
            // btnBack
            // 
            btnBack.BackColor = Color.White;
            btnBack.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnBack, "btnBack");
            btnBack.ForeColor = SystemColors.ControlDarkDark;
            btnBack.Name = "btnBack";
            btnBack.UseVisualStyleBackColor = true;
            btnBack.Click += new EventHandler(BtnBack_Click);
            // 
            // btnNext
            // 
            btnNext.BackColor = Color.LightSeaGreen;
            btnNext.FlatAppearance.BorderSize = 0;
            resources.ApplyResources(btnNext, "btnNext");
            btnNext.ForeColor = Color.White;
            btnNext.Name = "btnNext";
            btnNext.UseVisualStyleBackColor = true;
            btnNext.Click += new EventHandler(BtnNext_Click);
            // 
            // lblConfigure
            // 
            lblConfigure.BackColor = SystemColors.ButtonHighlight;
            resources.ApplyResources(lblConfigure, "lblConfigure");
            lblConfigure.Name = "lblConfigure";
            // 
            // dgvProtocolAdaptersList
            // 
            dgvProtocolAdaptersList.AllowUserToAddRows = false;
            dgvProtocolAdaptersList.AllowUserToDeleteRows = false;
            dgvProtocolAdaptersList.AllowUserToResizeColumns = false;
            dgvProtocolAdaptersList.AllowUserToResizeRows = false;
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = SystemColors.Control;
            cellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cellStyle.ForeColor = SystemColors.WindowText;
            cellStyle.SelectionBackColor = SystemColors.Control;
            cellStyle.SelectionForeColor = SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.True;
            dgvProtocolAdaptersList.ColumnHeadersDefaultCellStyle = cellStyle;
            dgvProtocolAdaptersList.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgvProtocolAdaptersList.Columns.AddRange(new DataGridViewColumn[] { Selected, Column2, Type });
            dgvProtocolAdaptersList.EnableHeadersVisualStyles = false;
            resources.ApplyResources(dgvProtocolAdaptersList, "dgvProtocolAdaptersList");
            dgvProtocolAdaptersList.MultiSelect = false;
            dgvProtocolAdaptersList.Name = "dgvProtocolAdaptersList";
            dgvProtocolAdaptersList.RowHeadersVisible = false;
            dgvProtocolAdaptersList.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.AutoSizeToDisplayedHeaders;
            dgvProtocolAdaptersList.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            dgvProtocolAdaptersList.CellContentClick += new DataGridViewCellEventHandler(OnDataGridCellContentClick);
            // 
            // Selected
            // 
            resources.ApplyResources(Selected, "Selected");
            Selected.Name = "Selected";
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
            // btnReload
            // 
            btnReload.BackColor = Color.LightSeaGreen;
            resources.ApplyResources(btnReload, "btnReload");
            btnReload.FlatAppearance.BorderSize = 0;
            btnReload.ForeColor = Color.White;
            btnReload.Name = "btnReload";
            btnReload.UseVisualStyleBackColor = false;
            btnReload.Click += new EventHandler(BtnReload_Click);
            // 
            // lblInfo
            // 
            resources.ApplyResources(lblInfo, "lblInfo");
            lblInfo.Name = "lblInfo";
            // 
            // ConfigurePAMqttClusterBase
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            Controls.Add(lblInfo);
            Controls.Add(btnReload);
            Controls.Add(dgvProtocolAdaptersList);
            Controls.Add(btnViewLog);
            Controls.Add(btnCancel);
            Controls.Add(btnBack);
            Controls.Add(btnNext);
            Controls.Add(lblConfigure);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigurePAMqttClusterBase";
            MouseDown += new MouseEventHandler(OnMouseDown);
            MouseMove += new MouseEventHandler(OnMouseMove);
            MouseUp += new MouseEventHandler(OnMouseUp);
            ((ISupportInitialize)(dgvProtocolAdaptersList)).EndInit();
            ResumeLayout(false);
        }
    }
}
