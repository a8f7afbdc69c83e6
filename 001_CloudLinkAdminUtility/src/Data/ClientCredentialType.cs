namespace CloudLinkAdminUtility.Data
{
	/// <summary>
	/// How clients of the agent's hosted services authenticate; stored as an int in the "agent.host" section.
	/// </summary>
	public enum ClientCredentialType
	{
		Anonymous,
		Windows,
		Certificate,
		WindowsAndCertificate
	}
}
