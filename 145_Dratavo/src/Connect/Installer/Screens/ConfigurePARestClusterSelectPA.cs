using Dratavo.Connect.Common.Clusterization;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  Selects the protocol adapter of the cluster this SOTICONNECTPAREST adapter joins, and obtains its
	///  compatibility validation data (as ConfigurePAMqttClusterSelectPA does for MQTT).
	/// </summary>
	public class ConfigurePARestClusterSelectPA : ConfigurePAClusterSelectPABase
	{
		private static ConfigurePAClusterSelectPABase instance;

		private ConfigurePARestClusterSelectPA()
		{
			Name = "ConfigurePARestClusterSelectPA";
			FirstTimeInitialize();
		}

		internal static ConfigurePAClusterSelectPABase Instance
		{
			get
			{
				// The adapter list is requested only when the page is first created.
				if (instance is null)
				{
					instance = new ConfigurePARestClusterSelectPA();
					RefreshInstance(instance);
				}
				return instance;
			}
		}

		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAREST;

		protected override IComponentClusterizationCustomization ClusterizationCustomization => clusterizationCustomization;

		protected override ProtocolAdapterValidationResult DeserializeAndProcessCompatibilityResult(ClusterizationOperationResult<string> compatibilityResult)
		{
			return clusterizationCustomization.Deserialize(compatibilityResult.Result);
		}

		private static readonly RestClusterizationCustomization clusterizationCustomization = new RestClusterizationCustomization(ClusterizationService.Value);
	}
}
