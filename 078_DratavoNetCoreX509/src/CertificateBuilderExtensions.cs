using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.NetCore.X509;

/// <summary>Extensions methods for <see cref="CertificateBuilder"/>.</summary>
public static class CertificateBuilderExtensions
{
	/// <summary>Sets the subject using a CN.</summary>
	/// <param name="builder">The target builder.</param>
	/// <param name="commonName">The common name.</param>
	/// <returns>The same instance.</returns>
	public static CertificateBuilder WithCommonName(this CertificateBuilder builder, string commonName)
	{
		if (builder == null)
			throw new ArgumentNullException(nameof(builder));

		// The common name goes through the same validation as the default builder, so null or
		// whitespace throws ArgumentException.
		return builder.WithSubject(X509Factory.CreateCommonDistinguishedName(commonName));
	}

	/// <summary>Sets the key usage extension as non-critical.</summary>
	/// <param name="builder">The target builder.</param>
	/// <param name="keyUsage">The extension key usage flags.</param>
	/// <returns>The same instance.</returns>
	public static CertificateBuilder WithNonCriticalKeyUsage(this CertificateBuilder builder, X509KeyUsageFlags keyUsage)
	{
		if (builder == null)
			throw new ArgumentNullException(nameof(builder));

		// Passing false marks the extension non-critical, so relying parties that do not
		// understand it may still accept the certificate.
		return builder.WithKeyUsage(new X509KeyUsageExtension(keyUsage, false));
	}
}
