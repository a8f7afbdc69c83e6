/*
 * JSON shape of the broker credentials column: client id and scopes as plain text, and the secret
 * and secret hash as Base64 ciphertext, each with its encryption key id.
 */
namespace Dratavo.TelnoNex.Persistence.CloudLink
{
	internal sealed class CloudLinkBrokerCredentialsData
	{
		public string ClientId
		{
			get;
			set;
		}
		public string Secret
		{
			get;
			set;
		}
		public string SecretHash
		{
			get;
			set;
		}
		public int SecretKeyId
		{
			get;
			set;
		}
		public int SecretHashKeyId
		{
			get;
			set;
		}
		public string AgentScope
		{
			get;
			set;
		}
		public string ClientScope
		{
			get;
			set;
		}
	}
}
