using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.NetCore.X509;

/// <summary>Builder for <see cref="X509Certificate2"/>.</summary>
public sealed class CertificateBuilder
{
	private readonly CertificateBuilderConfiguration _configuration;

	private X500DistinguishedName _distinguishedName;
	private DateTime _notBefore;
	private DateTime _notAfter;
	private X509KeyUsageExtension _keyUsage;

	/// <summary>Constructs an instance of <see cref="CertificateBuilder"/>.</summary>
	/// <param name="configuration">The configuration.</param>
	/// <param name="distinguishedName">The subject or target certificate name.</param>
	// ReSharper disable once MemberCanBePrivate.Global
	public CertificateBuilder(CertificateBuilderConfiguration configuration, X500DistinguishedName distinguishedName)
	{
		_configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));

		WithSubject(distinguishedName);
		// The default range is computed once, here, from DateTime.UtcNow rather than the
		// configuration's DateTimeSupplier, so a builder kept around keeps the dates of its
		// construction until WithTimeRange is called.
		var (from, to) = configuration.DefaultTimeRange(DateTime.UtcNow);
		WithTimeRange(from, to);
	}

	/// <summary>Configures the subject of the certificate.</summary>
	/// <param name="distinguishedName">The subject or target certificate name.</param>
	/// <returns>The same instance.</returns>
	public CertificateBuilder WithSubject(X500DistinguishedName distinguishedName)
	{
		_distinguishedName = distinguishedName ?? throw new ArgumentNullException(nameof(distinguishedName));
		return this;
	}

	/// <summary>Builds a self-signed certificate based on RSA.</summary>
	/// <returns>The certificate data.</returns>	
	public X509Certificate2 BuildSelfSignedRsa()
	{
		// The key pair lives only for this call; CreateSelfSigned returns a certificate that
		// carries its own copy of the private key, so disposing rsa afterwards leaves the result
		// usable.
		using var rsa = RSA.Create(_configuration.RsaKeySize);
		var request = new CertificateRequest(_distinguishedName, rsa, _configuration.HashAlgorithm, _configuration.RsaSignaturePadding);
		// Key usage is optional; without it the certificate is issued with no key usage extension
		// at all.
		if (_keyUsage != null)
			request.CertificateExtensions.Add(_keyUsage);

		// Local DateTime values are converted with the machine's offset, so pass UTC values to get
		// exactly the stated instants.
		return request.CreateSelfSigned(new DateTimeOffset(_notBefore), new DateTimeOffset(_notAfter));
	}

	/// <summary>Configures the certificate's start and end validity dates.</summary>
	/// <param name="notBefore">The start date for the certificate's validity.</param>
	/// <param name="notAfter">The end date for the certificate's validity.</param>
	/// <returns>The same instance.</returns>
	public CertificateBuilder WithTimeRange(DateTime notBefore, DateTime notAfter)
	{
		// Equal bounds are rejected too, so a certificate always has a validity window longer than
		// zero.
		if (notAfter <= notBefore)
			throw new ArgumentException();

		_notBefore = notBefore;
		_notAfter = notAfter;
		return this;
	}

	/// <summary>Configures the key usage extension.</summary>
	/// <param name="keyUsage">The key usage extension to apply.</param>
	/// <returns>The same instance.</returns>
	public CertificateBuilder WithKeyUsage(X509KeyUsageExtension keyUsage)
	{
		_keyUsage = keyUsage ?? throw new ArgumentNullException(nameof(keyUsage));
		return this;
	}
}
