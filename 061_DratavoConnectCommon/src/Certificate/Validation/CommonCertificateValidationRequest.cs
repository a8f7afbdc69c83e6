using System;
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.Connect.Common.Certificate.Validation;

/// <inheritdoc cref="ICertificateValidationRequest" />
public class CommonCertificateValidationRequest : ICertificateValidationRequest
{
	/// <inheritdoc/>
	public bool IsCustomRoot { get; set; }

	/// <inheritdoc/>
	public TimeSpan? MinAllowedRestOfExpirationTime { get; set; }

	/// <inheritdoc/>
	public bool MustHavePrivateKey { get; set; }

	/// <inheritdoc/>
	public string Password { get; set; }

	/// <inheritdoc/>
	public X509Certificate2 RootToValidateAgainst { get; set; }

	/// <inheritdoc/>
	public bool SkipChainValidation { get; set; }

	/// <inheritdoc/>
	public bool SkipPasswordValidation { get; set; }

	/// <inheritdoc/>
	public int? CertificateKeyLengthForExistingCertificate { get; set; }

	/// <inheritdoc/>
	public CertificateKeyAlgorithm KeyAlgorithm { get; set; }
}
