using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.NetCore.X509;

/// <summary>Factory for <see cref="X509Certificate2"/>.</summary>
public static class X509Factory
{
	/// <summary>Initiates the process of building an <see cref="X509Certificate2"/> with common settings.</summary>
	/// <param name="commonName">The certificate's common name.</param>
	/// <returns>The initiated builder for <see cref="X509Certificate2"/> instances.</returns>
	public static CertificateBuilder CreateDefaultBuilder(string commonName)
	{
		var configuration = CreateDefaultConfiguration();
		return new CertificateBuilder(configuration, CreateCommonDistinguishedName(commonName));
	}

	/// <summary>
	/// Builds "CN=&lt;name&gt;"; the name is inserted as-is, so commas, equals signs or quotes in
	/// it become part of the X.500 string parsing.
	/// </summary>
	internal static X500DistinguishedName CreateCommonDistinguishedName(string commonName)
	{
		// Null, empty and whitespace-only names are rejected before any distinguished name is
		// built.
		if (string.IsNullOrWhiteSpace(commonName))
			throw new ArgumentException(nameof(commonName));

		return new X500DistinguishedName($"CN={commonName}");
	}

	private static CertificateBuilderConfiguration CreateDefaultConfiguration()
	{
		return new CertificateBuilderConfiguration(
			rsaKeySize: 2048,
			hashAlgorithm: HashAlgorithmName.SHA256,
			rsaSignaturePadding: RSASignaturePadding.Pkcs1,
			defaultTimeRange: date => Tuple.Create(date - TimeSpan.FromDays(1), date.AddYears(2)),
			dateTimeSupplier: () => DateTime.UtcNow);
	}
}
