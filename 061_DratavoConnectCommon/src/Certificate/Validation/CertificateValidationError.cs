/*
 * Reasons that certificate validation fails, with NoError as zero. Unnumbered members count on
 * from 1, which puts ThumbprintNotFoundInStore at 15, just before the explicit 16 and 17.
 */
namespace Dratavo.Connect.Common.Certificate.Validation;

public enum CertificateValidationError
{
	NoError = 0,
	IncorrectCertificateImportMode = 1,
	FilePathNotSpecified,
	FileNotFound,
	PrivateKeyMissing,
	PrivateKeyNotPasswordProtected,
	CantVerifyX509CertificateChain,
	CryptographicException,
	UnknownException,
	ExportInvalidFilePath,
	ExportPasswordIsMissing,
	NotYetValid,
	Expired,
	LacksBasicConstraintForCertificateSigning,
	ExpiresLessThanAllowedAge,
	ThumbprintNotFoundInStore,
	/// <summary>
	/// These two values are pinned, so inserting a member above them would make an earlier member
	/// collide with 16.
	/// </summary>
	CertificateChainValidationFailedOnRevokation = 16,
	CertificateChainValidationFailedOnUntrustedRoot = 17,
}
