using Dratavo.Connect.Common.Certificate;
using Dratavo.Connect.Common.Installer;
using Dratavo.Connect.Installer.Common.Services.Clusterization;

namespace Dratavo.Connect.Installer.Screens
{
	/// <summary>
	///  The SOTICONNECTPAONVIF Protocol Adapter configuration page; the page itself is defined in the base class.
	/// </summary>
	public class ConfigurePAOnvif : ConfigurePABase
	{
		protected override ServiceNamesEnum ServiceName => ServiceNamesEnum.SOTICONNECTPAONVIF;
		protected override CertificateSubjectName CertificateSubjectName => CertificateSubjectName.SOTICONNECTPAOnvif;

		private static ConfigurePAOnvif instance;

		private ConfigurePAOnvif()
		{
			Name = "ConfigurePAOnvif";
			FirstTimeInitialize();
		}

		internal static ConfigurePAOnvif Instance
		{
			get
			{
				instance ??= new ConfigurePAOnvif();
				// Refreshed on every access, as ConfigurePAMqtt does.
				RefreshInstance(instance);
				return instance;
			}
		}
	}
}
