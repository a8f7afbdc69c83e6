using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;

namespace Dratavo.IoT.Installer.Screens
{
    public partial class ConfigurePAMqttCluster : ConfigurePAMqttClusterBase
    {
        private IContainer components;
        private Label label5;


        #region Windows Form Designer generated code
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAMqttCluster));

            label5 = new Label();

            SuspendLayout();

            //
            // label5
            // 
            resources.ApplyResources(label5, "label5");
            label5.BackColor = SystemColors.ButtonHighlight;
            label5.Name = "label5";
            //
            // ConfigurePAMqttCluster
            // 
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.ButtonHighlight;
            BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            Controls.Add(label5);
            FormBorderStyle = FormBorderStyle.None;
            MaximizeBox = false;
            Name = "ConfigurePAMqttCluster";
            ResumeLayout(false);
            PerformLayout();
        }
        #endregion
    }
}
