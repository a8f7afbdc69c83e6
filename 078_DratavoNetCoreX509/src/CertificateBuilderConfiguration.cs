using System;
using System.Security.Cryptography;

namespace Dratavo.NetCore.X509;

/// <summary>Certificate builder configuration.</summary>
public sealed class CertificateBuilderConfiguration
{
	/// <summary>Constructs an instance of <see cref="CertificateBuilderConfiguration"/>.</summary>
	/// <param name="rsaKeySize">The RSA key length in bits.</param>
	/// <param name="hashAlgorithm">The hash algorithm.</param>
	/// <param name="rsaSignaturePadding">The RSA signature padding.</param>
	/// <param name="defaultTimeRange">The default time range the certificates must be valid for.</param>
	/// <param name="dateTimeSupplier">The method supplying the current date and time.</param>
	public CertificateBuilderConfiguration(int rsaKeySize,
		HashAlgorithmName hashAlgorithm,
		RSASignaturePadding rsaSignaturePadding,
		Func<DateTime, Tuple<DateTime, DateTime>> defaultTimeRange,
		Func<DateTime> dateTimeSupplier)
	{
		// Only positivity is checked here; sizes RSA does not support fail later, when RSA.Create
		// is called in BuildSelfSignedRsa.
		if (rsaKeySize <= 0)
			throw new ArgumentException(nameof(rsaKeySize));

		RsaKeySize = rsaKeySize;
		HashAlgorithm = hashAlgorithm;
		RsaSignaturePadding = rsaSignaturePadding;
		// Takes the current time and returns (notBefore, notAfter); CertificateBuilder applies it
		// once, at construction.
		DefaultTimeRange = defaultTimeRange ?? throw new ArgumentNullException(nameof(defaultTimeRange));
		DateTimeSupplier = dateTimeSupplier ?? throw new ArgumentNullException(nameof(dateTimeSupplier));
	}

	/// The RSA key length in bits.
	public int RsaKeySize { get; }

	/// The hash algorithm.
	public HashAlgorithmName HashAlgorithm { get; }

	/// The RSA signature padding.
	public RSASignaturePadding RsaSignaturePadding { get; }

	/// The default time range the certificates must be valid for.
	public Func<DateTime, Tuple<DateTime, DateTime>> DefaultTimeRange { get; }

	/// The method supplying the current date and time.
	public Func<DateTime> DateTimeSupplier { get; }
}
