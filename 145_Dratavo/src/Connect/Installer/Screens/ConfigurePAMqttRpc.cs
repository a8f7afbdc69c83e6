using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  The SOTICONNECTPAMQTTRPC Protocol Adapter configuration page; the page itself is defined in the base class.
	/// </summary>
	public class ConfigurePAMqttRpc : ConfigurePABase
	{
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAMQTTRPC;
		protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.SOTICONNECTPAMqttRpc;
		protected override bool IsClusterable => true;
		protected override IComponentClusterizationCustomization ClusterizationCustomization => new MqttRpcClusterizationCustomization();

		private static ConfigurePAMqttRpc instance;

		private ConfigurePAMqttRpc()
		{
			Name = "ConfigurePAMqttRpc";
			FirstTimeInitialize();
		}

		internal static ConfigurePAMqttRpc Instance
		{
			get
			{
				instance ??= new ConfigurePAMqttRpc();
				// Refreshed on every access, as ConfigurePAMqtt does.
				RefreshInstance(instance);
				return instance;
			}
		}
	}
}
