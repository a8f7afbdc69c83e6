namespace Dratavo.Connect.Installer.Screens
{
    partial class SelectComponents
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SelectComponents));
            this.btnViewLog = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnBack = new System.Windows.Forms.Button();
            this.btnNext = new System.Windows.Forms.Button();
            this.lblDescription = new System.Windows.Forms.Label();
            this.cbMS = new System.Windows.Forms.CheckBox();
            this.cbLS = new System.Windows.Forms.CheckBox();
            this.cbSimHue = new System.Windows.Forms.CheckBox();
            this.cbSimMqtt = new System.Windows.Forms.CheckBox();
            this.cbPARest = new System.Windows.Forms.CheckBox();
            this.cbPAMqtt = new System.Windows.Forms.CheckBox();
            this.cbPAMqttRpc = new System.Windows.Forms.CheckBox();
            this.label7 = new System.Windows.Forms.Label();
            this.cbFSS = new System.Windows.Forms.CheckBox();
            this.cbSimMqttSensor = new System.Windows.Forms.CheckBox();
            this.cbSimGenThermal = new System.Windows.Forms.CheckBox();
            this.cbPASnmp = new System.Windows.Forms.CheckBox();
            this.componentFlowLayout = new System.Windows.Forms.FlowLayoutPanel();
            this.cbSqlDb = new System.Windows.Forms.CheckBox();
            this.cbPAOnvif = new System.Windows.Forms.CheckBox();
            this.warningMessage = new System.Windows.Forms.Label();
            this.cbAdminUtility = new System.Windows.Forms.CheckBox();
            this.componentFlowLayout.SuspendLayout();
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
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.FlatAppearance.BorderSize = 0;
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
            // lblDescription
            //
            resources.ApplyResources(this.lblDescription, "lblDescription");
            this.lblDescription.Name = "lblDescription";
            //
            // cbMS
            //
            resources.ApplyResources(this.cbMS, "cbMS");
            this.cbMS.Checked = true;
            this.cbMS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbMS.Name = "cbMS";
            this.cbMS.UseVisualStyleBackColor = true;
            this.cbMS.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbLS
            //
            resources.ApplyResources(this.cbLS, "cbLS");
            this.cbLS.Checked = true;
            this.cbLS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbLS.Name = "cbLS";
            this.cbLS.UseVisualStyleBackColor = true;
            this.cbLS.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbSimHue
            //
            resources.ApplyResources(this.cbSimHue, "cbSimHue");
            this.cbSimHue.Name = "cbSimHue";
            this.cbSimHue.UseVisualStyleBackColor = true;
            this.cbSimHue.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbSimMqtt
            //
            resources.ApplyResources(this.cbSimMqtt, "cbSimMqtt");
            this.cbSimMqtt.Checked = true;
            this.cbSimMqtt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSimMqtt.Name = "cbSimMqtt";
            this.cbSimMqtt.UseVisualStyleBackColor = true;
            this.cbSimMqtt.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbPARest
            //
            resources.ApplyResources(this.cbPARest, "cbPARest");
            this.cbPARest.Checked = true;
            this.cbPARest.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPARest.Name = "cbPARest";
            this.cbPARest.UseVisualStyleBackColor = true;
            this.cbPARest.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbPAMqtt
            //
            resources.ApplyResources(this.cbPAMqtt, "cbPAMqtt");
            this.cbPAMqtt.Checked = true;
            this.cbPAMqtt.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPAMqtt.Name = "cbPAMqtt";
            this.cbPAMqtt.UseVisualStyleBackColor = true;
            this.cbPAMqtt.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbPAMqttRpc
            //
            resources.ApplyResources(this.cbPAMqttRpc, "cbPAMqttRpc");
            this.cbPAMqttRpc.Checked = true;
            this.cbPAMqttRpc.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPAMqttRpc.Name = "cbPAMqttRpc";
            this.cbPAMqttRpc.UseVisualStyleBackColor = true;
            this.cbPAMqttRpc.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // label7
            //
            resources.ApplyResources(this.label7, "label7");
            this.label7.Name = "label7";
            //
            // cbFSS
            //
            resources.ApplyResources(this.cbFSS, "cbFSS");
            this.cbFSS.Checked = true;
            this.cbFSS.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbFSS.Name = "cbFSS";
            this.cbFSS.UseVisualStyleBackColor = true;
            this.cbFSS.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbSimMqttSensor
            //
            resources.ApplyResources(this.cbSimMqttSensor, "cbSimMqttSensor");
            this.cbSimMqttSensor.Checked = true;
            this.cbSimMqttSensor.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSimMqttSensor.Name = "cbSimMqttSensor";
            this.cbSimMqttSensor.UseVisualStyleBackColor = true;
            this.cbSimMqttSensor.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbSimGenThermal
            //
            resources.ApplyResources(this.cbSimGenThermal, "cbSimGenThermal");
            this.cbSimGenThermal.Checked = true;
            this.cbSimGenThermal.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSimGenThermal.Name = "cbSimGenThermal";
            this.cbSimGenThermal.UseVisualStyleBackColor = true;
            this.cbSimGenThermal.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // cbPASnmp
            //
            resources.ApplyResources(this.cbPASnmp, "cbPASnmp");
            this.cbPASnmp.Checked = true;
            this.cbPASnmp.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbPASnmp.Name = "cbPASnmp";
            this.cbPASnmp.UseVisualStyleBackColor = true;
            this.cbPASnmp.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // componentFlowLayout
            //
            resources.ApplyResources(this.componentFlowLayout, "componentFlowLayout");
            this.componentFlowLayout.Controls.Add(this.cbSqlDb);
            this.componentFlowLayout.Controls.Add(this.cbMS);
            this.componentFlowLayout.Controls.Add(this.cbLS);
            this.componentFlowLayout.Controls.Add(this.cbFSS);
            this.componentFlowLayout.Controls.Add(this.cbPARest);
            this.componentFlowLayout.Controls.Add(this.cbPAMqtt);
            this.componentFlowLayout.Controls.Add(this.cbPAMqttRpc);
            this.componentFlowLayout.Controls.Add(this.cbPASnmp);
            this.componentFlowLayout.Controls.Add(this.cbPAOnvif);
            this.componentFlowLayout.Name = "componentFlowLayout";
            //
            // cbSqlDb
            //
            resources.ApplyResources(this.cbSqlDb, "cbSqlDb");
            this.cbSqlDb.Checked = true;
            this.cbSqlDb.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbSqlDb.Name = "cbSqlDb";
            this.cbSqlDb.UseVisualStyleBackColor = true;
            //
            // cbPAOnvif
            //
            resources.ApplyResources(this.cbPAOnvif, "cbPAOnvif");
            this.cbPAOnvif.Name = "cbPAOnvif";
            this.cbPAOnvif.UseVisualStyleBackColor = true;
            this.cbPAOnvif.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // warningMessage
            //
            resources.ApplyResources(this.warningMessage, "warningMessage");
            this.warningMessage.ForeColor = System.Drawing.Color.Red;
            this.warningMessage.Name = "warningMessage";
            //
            // cbAdminUtility
            //
            resources.ApplyResources(this.cbAdminUtility, "cbAdminUtility");
            this.cbAdminUtility.Checked = true;
            this.cbAdminUtility.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAdminUtility.Name = "cbAdminUtility";
            this.cbAdminUtility.UseVisualStyleBackColor = true;
            this.cbAdminUtility.CheckedChanged += new System.EventHandler(this.CheckboxClickHandler);
            //
            // SelectComponents
            //
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
            this.Controls.Add(this.cbAdminUtility);
            this.Controls.Add(this.warningMessage);
            this.Controls.Add(this.cbSimGenThermal);
            this.Controls.Add(this.cbSimMqttSensor);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.cbSimMqtt);
            this.Controls.Add(this.cbSimHue);
            this.Controls.Add(this.btnViewLog);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnBack);
            this.Controls.Add(this.btnNext);
            this.Controls.Add(this.lblDescription);
            this.Controls.Add(this.componentFlowLayout);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.Name = "SelectComponents";
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp);
            this.componentFlowLayout.ResumeLayout(false);
            this.componentFlowLayout.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Label lblDescription;
        private System.Windows.Forms.Button btnNext;
        private System.Windows.Forms.Button btnBack;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnViewLog;
        private System.Windows.Forms.CheckBox cbMS;
        private System.Windows.Forms.CheckBox cbLS;
        private System.Windows.Forms.CheckBox cbSimHue;
        private System.Windows.Forms.CheckBox cbSimMqtt;
        private System.Windows.Forms.CheckBox cbPARest;
        private System.Windows.Forms.CheckBox cbPAMqtt;
        private System.Windows.Forms.CheckBox cbPAMqttRpc;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox cbFSS;
        private System.Windows.Forms.CheckBox cbSimMqttSensor;
        private System.Windows.Forms.CheckBox cbSimGenThermal;
        private System.Windows.Forms.CheckBox cbPASnmp;
        private System.Windows.Forms.FlowLayoutPanel componentFlowLayout;
        private System.Windows.Forms.CheckBox cbPAOnvif;
        private System.Windows.Forms.CheckBox cbSqlDb;
        private System.Windows.Forms.Label warningMessage;
        private System.Windows.Forms.CheckBox cbAdminUtility;
    }
}
