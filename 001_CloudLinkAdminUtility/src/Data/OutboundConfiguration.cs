namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// The fields of a connection shown by "View configuration".
	/// </summary>
	public class OutboundConfiguration
	{
		public string AgentName { get; set; }
		public string Application { get; set; }
		public string AgentIdentifier { get; set; }
		public string ConfigurationEndpoint { get; set; }
		public string AuthorizationEndpoint { get; set; }
		public string ClientCertificatesEndpoint { get; set; }
		public string BrokerEndpoint { get; set; }
	}
}
