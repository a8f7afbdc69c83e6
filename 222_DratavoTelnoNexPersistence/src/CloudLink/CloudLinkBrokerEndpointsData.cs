/*
 * JSON shape of the broker endpoints column, written by CloudLinkBrokerCollection.Create and read
 * back in RecordToBroker without encryption.
 */
namespace Dratavo.TelnoNex.Persistence.CloudLink
{
	internal sealed class CloudLinkBrokerEndpointsData
	{
		public string AgentEndpoint
		{
			get;
			set;
		}
		public string ClientEndpoint
		{
			get;
			set;
		}
		public string AuthorizationEndpoint
		{
			get;
			set;
		}
		public string ConfigurationEndpoint
		{
			get;
			set;
		}
		public string CertificatesEndpoint
		{
			get;
			set;
		}
		public string DiscoveryEndpoint
		{
			get;
			set;
		}
	}
}
