/*
 * The MQTT protocol-adapter configuration screen, kept as one shared instance that is created on
 * first access. It gives ConfigurePABase the MQTT service name, the certificate subject, a
 * clusterable flag and an MQTT clusterization customization.
 */
using Dratavo.IoT.Common.Certificate;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using Dratavo.IoT.Installer.Common;
using Serilog.Events;
using Dratavo.IoT.Installer.Common.Configs;

namespace Dratavo.IoT.Installer.Screens
{
    public class ConfigurePAMqtt : ConfigurePABase
    {
        private static ConfigurePAMqtt instance;

        private System.ComponentModel.IContainer components;

        protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAMQTT;

        protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.DRATAVO_CONNECT_PROTOCOL_ADAPTER_MQTT;

        protected override bool IsClusterable => true;

        /// <summary>
        /// Builds a new customization object on every read.
        /// </summary>
        protected override IComponentClusterizationCustomization ClusterizationCustomization => new MqttClusterizationCustomization();

        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurePAMqtt"/> class.
        /// </summary>
        private ConfigurePAMqtt()
        {
            // Designer setup runs first, then FirstTimeInitialize from the base class.
            InitializeComponent();
            FirstTimeInitialize();
        }

        internal static ConfigurePAMqtt Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigurePAMqtt();
                }

                // Runs on every access, not only the first, so each time the screen is fetched it
                // is refreshed.
                RefreshInstance(instance);

                return instance;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAMqtt));
            this.SuspendLayout();
            this.AutoScaleMode = AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            resources.ApplyResources(this, "$this");
            this.Name = "ConfigurePAMqtt";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
