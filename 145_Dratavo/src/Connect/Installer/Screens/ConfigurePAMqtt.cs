using System.ComponentModel;

using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;
using Dratavo.Connect.Installer.Properties;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  The implementation of the class for managing the Protocol Adapter configuration page which is defined in the base class.
	/// </summary>
	public class ConfigurePAMqtt : ConfigurePABase
	{
		/// <summary>
		/// The same service key as the cluster selection page, so both pages configure one
		/// ServiceConfigs entry.
		/// </summary>
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAMQTT;
		protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.SOTICONNECTPAMqtt;

		/// <summary>
		/// Marks this adapter as one that can join a cluster.
		/// </summary>
		protected override bool IsClusterable => true;

		protected override IComponentClusterizationCustomization ClusterizationCustomization
		{
			// A new customization object is built on every read. Nothing is kept between reads.
			get { return new MqttClusterizationCustomization(); }
		}

		private static ConfigurePAMqtt instance;

		private ConfigurePAMqtt()
		{
			InitializeComponent();
			FirstTimeInitialize();
		}

		internal static ConfigurePAMqtt Instance
		{
			get
			{
				// Factory method to create an instance of this class.
				if (instance is null)
					instance = new ConfigurePAMqtt();
				// This runs on every access, not only on first creation, so each return to the
				// page refreshes it.
				RefreshInstance(instance);
				return instance;
			}
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigurePAMqtt));
			this.SuspendLayout();
			// 
			// $this
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
			this.BackgroundImage = global::Dratavo.Connect.Installer.Properties.Resources.installer_background;
			resources.ApplyResources(this, "$this");
			this.Name = "ConfigurePAMqtt";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
