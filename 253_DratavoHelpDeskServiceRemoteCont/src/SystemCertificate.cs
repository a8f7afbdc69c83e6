/*
 * Wraps certificate and key text from a configuration element. When the encoded attribute is true,
 * each non-blank value is passed through SimpleEncoder.Decrypt every time it is read; otherwise it
 * is returned as stored.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using Dratavo.Cryptography;


namespace Dratavo.HelpDesk.Service.RemoteControl
{
	[ExcludeFromCodeCoverage]
	public class SystemCertificate : ConfigurationElement
	{
		public SystemCertificate()
		{
		}

		/// <summary>
		/// For elements built in code, encoded is set to false, so both getters return these
		/// strings unchanged.
		/// </summary>
		public SystemCertificate(string certData, string keyData)
		{
			this["certData"] = certData;
			this["keyData"] = keyData;
			this["encoded"] = false;
		}

		[ConfigurationProperty("certData", IsRequired = true)]
		public string CertificateData
		{
			get
			{
				var value = (string)this["certData"];
				// A blank or whitespace value skips decryption even when Encoded is true.
				return !string.IsNullOrWhiteSpace(value) && Encoded ? SimpleEncoder.Decrypt(value, true) : value;
			}
		}

		[ConfigurationProperty("keyData", IsRequired = true)]
		public string KeyData
		{
			get
			{
				var value = (string)this["keyData"];
				return !string.IsNullOrWhiteSpace(value) && Encoded ? SimpleEncoder.Decrypt(value, true) : value;
			}
		}

		[ConfigurationProperty("encoded", IsRequired = false, DefaultValue = false)]
		public bool Encoded
		{
			get { return (bool) this["encoded"]; }
		}
	}
}
