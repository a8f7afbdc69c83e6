using System.Linq;
using Serilog;
using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  Manages the MQTT Protocol Adapter configuration for cluster.
	///  First step is to select PA from cluster, and to obtain compatibility Validation Data.
	/// </summary>
	public class ConfigurePAMqttClusterSelectPA : ConfigurePAClusterSelectPABase
	{
		/// <summary>
		/// The one page instance shared by every access; it is created on first access.
		/// </summary>
		private static ConfigurePAClusterSelectPABase instance;

		private ConfigurePAMqttClusterSelectPA()
		{
			InitializeComponent();
			FirstTimeInitialize();
		}

		internal static ConfigurePAClusterSelectPABase Instance { 
			get
			{
				// Factory method to create an instance of this class.
				if (instance is null) 
					{
						// The adapter list is requested only here, when the page is first created.
						// Later visits keep the rows they have until Reload is pressed.
						instance = new ConfigurePAMqttClusterSelectPA();
						RefreshInstance(instance);
				}
				return instance;
			} 
		}

		/// <summary>
		/// The same service key as ConfigurePAMqtt, so both pages read and write the same
		/// ServiceConfigs entry.
		/// </summary>
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAMQTT;

		protected override IComponentClusterizationCustomization ClusterizationCustomization => clusterizationCustomization;

		protected override ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
		{
			var mqttResult = clusterizationCustomization.Deserialize(compatibilityResult.Result);

			// The tenant prefix override is written only when the check succeeded and the result
			// is valid. Otherwise any earlier value is left untouched.
			if (compatibilityResult.IsSuccess &&
				mqttResult.IsValid)
			{
				// Stored as the text "true" or "false" under useConnectTenantId.
				InstallerConfigs.ServiceConfigs[ServiceName].ConfigOverrides["useConnectTenantId"]
							= (mqttResult.UseTenantIdPrefix ? "true" : "false");
			}

			return mqttResult;
		}

		/// <summary>
		/// One shared instance is used both to load the list and to deserialize results.
		/// </summary>
		private static readonly MqttClusterizationCustomization clusterizationCustomization =
													new MqttClusterizationCustomization();

		#region Windows Form Designer generated code

		private System.ComponentModel.IContainer components;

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePAMqttClusterSelectPA));
			this.SuspendLayout();
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
			this.Name = "ConfigurePAMqttClusterSelectPA";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
