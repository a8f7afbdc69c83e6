/*
 * Options for validating one certificate: password, private-key requirement, root to chain
 * against, minimum remaining validity and which checks to skip.
 */
using System.Security.Cryptography.X509Certificates;

namespace Dratavo.IoT.Common.Certificate.Validation;

public interface ICertificateValidationRequest
{
	bool IsCustomRoot { get; set; }
	TimeSpan? MinAllowedRestOfExpirationTime { get; set; }
	bool MustHavePrivateKey { get; set; }
	string Password { get; set; }
	X509Certificate2 RootToValidateAgainst { get; set; }
	bool SkipChainValidation { get; set; }
	bool SkipPasswordValidation { get; set; }
}
