/*
 * The MQTT variant of the cluster adapter-selection screen, kept as one shared instance. It
 * supplies the MQTT service name and a single customization object, and its override both
 * deserializes the validation payload and records the tenant-id setting when the adapter is
 * approved.
 */
using Dratavo.IoT.Common.Clusterization;
using Dratavo.IoT.Common.Installer;
using Dratavo.IoT.Installer.Screens;
using Dratavo.IoT.Installer.Common.Services.Clusterization;
using System.ComponentModel;
using System.Windows.Forms;
using Dratavo.IoT.Installer.Common;
using System.Drawing;
using Dratavo.IoT.Installer.Common.Configs;

namespace Dratavo.IoT.Installer.Screens
{
    public class ConfigurePAMqttClusterSelectPA : ConfigurePAClusterSelectPABase
    {
        private static ConfigurePAClusterSelectPABase instance;
        /// <summary>
        /// One static object serves both the ClusterizationCustomization property and the
        /// deserialization in the override.
        /// </summary>
        private static MqttClusterizationCustomization clusterizationCustomization = new MqttClusterizationCustomization();

        private System.ComponentModel.IContainer components;

        protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAMQTT;

        protected override IComponentClusterizationCustomization ClusterizationCustomization => clusterizationCustomization;

        private ConfigurePAMqttClusterSelectPA()
        {
            InitializeComponent();
            FirstTimeInitialize();
        }

        internal static ConfigurePAClusterSelectPABase Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigurePAMqttClusterSelectPA();

                    // Refreshes only when the instance is created, so later accesses keep the
                    // loaded list; the Reload button loads it again.
                    RefreshInstance(instance);
                }

                return instance;
            }
        }

        protected override ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
        {
            // Deserializes even when the operation failed; an exception thrown here is caught by
            // ProcessPaCompatibilityCheckingResults.
            var validationResult = clusterizationCustomization.Deserialize(compatibilityResult.Result);

            if (compatibilityResult.IsSuccess && validationResult.IsValid)
            {
                // Uses the same approval condition as the base class and stores the flag as the
                // string "true" or "false".
                InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["useConnectTenantId"] = validationResult.UseTenantIdPrefix ? "true" : "false";
            }

            return validationResult;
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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ConfigurePAMqttClusterSelectPA));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.BackgroundImage = global::Dratavo.IoT.Installer.Properties.Resources.installer_background;
            this.Name = "ConfigurePAMqttClusterSelectPA";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
