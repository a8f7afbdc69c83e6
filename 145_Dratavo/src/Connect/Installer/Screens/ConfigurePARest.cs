using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  The SOTICONNECTPAREST Protocol Adapter configuration page; the page itself is defined in the base class.
	/// </summary>
	public class ConfigurePARest : ConfigurePABase
	{
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAREST;
		protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.SOTICONNECTPARest;
		protected override bool IsClusterable => true;
		protected override IComponentClusterizationCustomization ClusterizationCustomization => new RestClusterizationCustomization(ClusterizationService.Value);

		private static ConfigurePARest instance;

		private ConfigurePARest()
		{
			Name = "ConfigurePARest";
			FirstTimeInitialize();
		}

		internal static ConfigurePARest Instance
		{
			get
			{
				instance ??= new ConfigurePARest();
				// Refreshed on every access, as ConfigurePAMqtt does.
				RefreshInstance(instance);
				return instance;
			}
		}
	}
}
