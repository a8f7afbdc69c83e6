using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  The SOTICONNECTPASNMP Protocol Adapter configuration page; the page itself is defined in the base class.
	/// </summary>
	public class ConfigurePASnmp : ConfigurePABase
	{
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPASNMP;
		protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.SOTICONNECTPASnmp;

		private static ConfigurePASnmp instance;

		private ConfigurePASnmp()
		{
			Name = "ConfigurePASnmp";
			FirstTimeInitialize();
		}

		internal static ConfigurePASnmp Instance
		{
			get
			{
				instance ??= new ConfigurePASnmp();
				// Refreshed on every access, as ConfigurePAMqtt does.
				RefreshInstance(instance);
				return instance;
			}
		}
	}
}
