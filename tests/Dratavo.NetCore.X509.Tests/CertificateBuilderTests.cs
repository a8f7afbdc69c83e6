using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.NetCore.X509;
using Xunit;

namespace Dratavo.NetCore.X509.Tests;

public class CertificateBuilderTests
{
	/// <summary>
	/// Only the given root is trusted. Revocation checking is off, so the result rests on
	/// signatures and that root alone.
	/// </summary>
	private static bool Verifies(X509Certificate2 certificate, X509Certificate2 root)
	{
		using var chain = new X509Chain();
		chain.ChainPolicy.TrustMode = X509ChainTrustMode.CustomRootTrust;
		chain.ChainPolicy.CustomTrustStore.Add(root);
		chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
		return chain.Build(certificate);
	}

	[Fact]
	public void DefaultBuilderMakesSelfSignedRsaCertificate()
	{
		var before = DateTime.UtcNow;
		using var certificate = X509Factory.CreateDefaultBuilder("Cloud Link Authorization")
			.WithNonCriticalKeyUsage(X509KeyUsageFlags.DigitalSignature)
			.BuildSelfSignedRsa();

		Assert.Equal("CN=Cloud Link Authorization", certificate.Subject);
		Assert.Equal(certificate.Subject, certificate.Issuer);
		Assert.True(certificate.HasPrivateKey);
		Assert.Equal(2048, certificate.GetRSAPublicKey().KeySize);
		Assert.Equal("1.2.840.113549.1.1.11", certificate.SignatureAlgorithm.Value); // sha256RSA
		var keyUsage = Assert.Single(certificate.Extensions.OfType<X509KeyUsageExtension>());
		Assert.Equal(X509KeyUsageFlags.DigitalSignature, keyUsage.KeyUsages);
		Assert.False(keyUsage.Critical);
		// The default validity runs from one day before creation to two years after. The ±2 s
		// bounds allow for time spent running the test.
		Assert.InRange(certificate.NotBefore.ToUniversalTime(), before.AddDays(-1).AddSeconds(-2), before.AddDays(-1).AddSeconds(2));
		Assert.InRange(certificate.NotAfter.ToUniversalTime(), before.AddYears(2).AddSeconds(-2), before.AddYears(2).AddSeconds(2));
		// A self-signed certificate verifies when it is its own trust root.
		Assert.True(Verifies(certificate, certificate));
	}

	[Fact]
	public void BuiltCertificateActsAsCaForSignedCertificate()
	{
		// The builder has no CA-signing method and sets no Basic Constraints, so its KeyCertSign certificate
		// signs the leaf through a signature generator.
		using var ca = X509Factory.CreateDefaultBuilder("Dratavo Test CA")
			.WithNonCriticalKeyUsage(X509KeyUsageFlags.KeyCertSign | X509KeyUsageFlags.CrlSign)
			.BuildSelfSignedRsa();
		using var rsa = RSA.Create(2048);
		var request = new CertificateRequest("CN=device", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
		// The leaf's validity sits one minute inside the CA's at each end. The four bytes are the
		// leaf's serial number.
		using var leaf = request.Create(ca.SubjectName, X509SignatureGenerator.CreateForRSA(ca.GetRSAPrivateKey(), RSASignaturePadding.Pkcs1), ca.NotBefore.AddMinutes(1), ca.NotAfter.AddMinutes(-1), new byte[] { 1, 2, 3, 4 });

		Assert.Equal("CN=Dratavo Test CA", leaf.Issuer);
		Assert.True(Verifies(leaf, ca));
		// This certificate has the same subject name but a different key. It must not validate the
		// leaf, which shows that the chain checks the signature, not just the issuer name.
		using var stranger = X509Factory.CreateDefaultBuilder("Dratavo Test CA").BuildSelfSignedRsa();
		Assert.False(Verifies(leaf, stranger));
	}

	[Fact]
	public void TimeRangeAndConfigurationAreApplied()
	{
		// The arguments are key size, hash, padding, a default range derived from a date (here
		// date to date + 1 day), and a clock.
		var configuration = new CertificateBuilderConfiguration(3072, HashAlgorithmName.SHA384, RSASignaturePadding.Pkcs1,
			date => Tuple.Create(date, date.AddDays(1)), () => DateTime.UtcNow);
		var notBefore = new DateTime(2030, 1, 2, 3, 4, 5, DateTimeKind.Utc);
		using var certificate = new CertificateBuilder(configuration, new X500DistinguishedName("CN=a, O=Dratavo"))
			.WithTimeRange(notBefore, notBefore.AddDays(10))
			.BuildSelfSignedRsa();

		Assert.Equal("CN=a, O=Dratavo", certificate.Subject);
		Assert.Equal(notBefore, certificate.NotBefore.ToUniversalTime());
		Assert.Equal(notBefore.AddDays(10), certificate.NotAfter.ToUniversalTime());
		Assert.Equal(3072, certificate.GetRSAPublicKey().KeySize);
		Assert.Equal("1.2.840.113549.1.1.12", certificate.SignatureAlgorithm.Value); // sha384RSA
		// No key usage was requested, so no extension is written.
		Assert.Empty(certificate.Extensions.OfType<X509KeyUsageExtension>());
	}

	[Fact]
	public void InvalidInputsAreRejected()
	{
		var builder = X509Factory.CreateDefaultBuilder("x");
		var now = DateTime.UtcNow;

		// Equal start and end times are rejected, so a range must have nonzero length. A
		// whitespace-only or null common name is rejected too.
		Assert.Throws<ArgumentException>(() => builder.WithTimeRange(now, now));
		Assert.Throws<ArgumentException>(() => builder.WithCommonName(" "));
		Assert.Throws<ArgumentException>(() => X509Factory.CreateDefaultBuilder(null));
	}
}
